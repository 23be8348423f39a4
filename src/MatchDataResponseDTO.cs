using System.Collections.Generic;

/// <summary>
/// One poll of a match: the opponent's messages in base64, in the order sent, the server's turn clock,
/// and the match state and network id the server holds.
/// </summary>
public class MatchDataResponseDTO
{
    public List<string> datas;
    public float secondsLeftOfTurn;
    public short currentTurn;
    public int state;
    public ulong networkId;
}
