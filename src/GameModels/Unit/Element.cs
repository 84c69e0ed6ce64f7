/*
 * Element matchups form a three-way cycle: Fire beats Nature, Nature beats Water, and Water beats
 * Fire. GetCompatibilityRetio returns the high ratio when the attacker beats the receiver and the
 * worst ratio when the receiver beats the attacker. Every other pair, including elements outside
 * the table, gives 1.0.
 */
using System.Collections.Generic;
using System.Linq;
using static Enums;
using UnityEngine;

namespace GameModels.Unit
{
    public static class Element
{
    public static Dictionary<Enums.Element, Enums.Element> ElementCompatibility = new Dictionary<Enums.Element, Enums.Element>()
    {
        { Enums.Element.Fire, Enums.Element.Nature },
        { Enums.Element.Nature, Enums.Element.Water },
        { Enums.Element.Water, Enums.Element.Fire}
    };

    public static double GetCompatibilityRetio(Enums.Element applierElement, Enums.Element receiverElement)
    {
        // Stays 1.0 for the same element or any element not in the table.
        double compatibilityRatio = 1.0;
        // For example, Water attacking Fire is high. Fire attacking Water finds Water as the key
        // whose value is Fire, so it is worst.
        if (ElementCompatibility.ContainsKey(applierElement)
            && ElementCompatibility[applierElement] == receiverElement)
        {
            //攻撃側が優位
            compatibilityRatio = Const.HIGH_EFFECT_ELEMENT_RETIO;
        }
        //攻撃側が格下であるとき
        else if (ElementCompatibility.ContainsValue(applierElement)
            && ElementCompatibility.First(x => x.Value == applierElement).Key == receiverElement)
        {
            //攻撃側が不利
            compatibilityRatio = Const.WORST_EFFECT_ELEMENT_RETIO;
        }
        return compatibilityRatio;
    }
}
}
