/*
 * Serializable user party record: a sequence number, the member unit ids and a list of support
 * cards.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UsrParty
{
    #region Back-end column

    public int UsrPartySeq;
    public List<int> PartyUnitIdList;
    public List<UsrSupportCard> UsrSupportCardList;

    #endregion
}
