/*
 * Checks the new-user save: starter units 1000 to 1002, five battle parties each with units 1 to 3
 * and support card 7002, a single Level trophy count and 3000 followers.
 */
using System.Linq;
using Xunit;

public class NewUserTests
{
    [Fact]
    public void NewUserStartsWithTheThreeStartersInEveryParty()
    {
        var data = SaveDataModel.GetNewUserData();
        Assert.Equal(new[] { 1000, 1001, 1002 }, data.UsrUnitList.Select(u => u.MstUnitId));
        Assert.Equal(5, data.UsrBattlePartyList.Count);
        Assert.All(data.UsrBattlePartyList, p =>
        {
            Assert.Equal(new[] { 1, 2, 3 }, p.PartyUnitIdList);
            Assert.Equal(7002, Assert.Single(p.UsrSupportCardList).MstSupportCardId);
        });
        Assert.Equal(Enums.TrophyType.Level, Assert.Single(data.UsrTrophyNumList).Type);
        Assert.Equal(3000, data.Followers);
    }
}
