/// <summary>
/// The opponent's nickname, passed by GameState.OpponentFound to OnOpponentFound listeners.
/// </summary>
public class OpponentInfoDTO
{
    public string OpponentNickname;
}
