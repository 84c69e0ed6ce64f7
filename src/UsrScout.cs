/*
 * Serializable per-scout record of selectable ticket count and stock.
 */
using System;

[Serializable]
public class UsrScout
{
    public int MstScoutId;
    public int SelectableTicketCount;
    public int SelectableTicketStock;
}
