/*
 * Serializable prom party: a sequence number and its member unit Ids.
 */
using System.Collections.Generic;

[System.Serializable]
public class UsrPromParty
{
    public int UsrPartySeq;
    public List<int> PartyUnitIdList;

    public UsrPromParty()
    {

    }
}
