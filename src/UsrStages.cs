/*
 * Serializable holder of stage status rows and first-cleared stage Ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UsrStages
{
    public List<UsrStageStatus> UsrStageStatusList;
    public List<int> UsrStageFirstCleared;
}
