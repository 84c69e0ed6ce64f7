using System.Linq;
using UnityEngine;
using Xunit;

public class NewUserTests
{
    [Fact]
    public void NewUserStartsWithTheThreeStartersInEveryPartyAndSurvivesJson()
    {
        var data = SaveDataModel.GetNewUserData();
        var copy = JsonUtility.FromJson<UsrSaveData>(JsonUtility.ToJson(data));

        Assert.Equal(new[] { 1000, 1001, 1002 }, copy.UsrUnitList.Select(u => u.MstUnitId));
        Assert.Equal(5, copy.UsrBattlePartyList.Count);
        Assert.All(copy.UsrBattlePartyList, p =>
        {
            Assert.Equal(new[] { 1, 2, 3 }, p.PartyUnitIdList);
            Assert.Equal(7002, Assert.Single(p.UsrSupportCardList).MstSupportCardId);
        });
        Assert.Equal(Enums.TrophyType.Level, Assert.Single(copy.UsrTrophyNumList).Type);
        Assert.Equal(3000, copy.Followers);
    }
}
