/*
 * Holds a unit's starting level and element as two public fields, with no behavior.
 */
using UnityEngine;

namespace GameModels.Unit
{
    /// ------------------------------------------------------
    ///     ユニットの初期情報クラス
    /// ------------------------------------------------------
    public class UnitInfo
    {
        public int Level;
        public Enums.Element Element;
    }
}
