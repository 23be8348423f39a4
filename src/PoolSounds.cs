/// <summary>
/// Sound effects; each loads Resources/Sounds/&lt;member&gt;. Values must run 0..n-1 without gaps
/// (SoundManagerExtensions indexes its clip array with them).
/// </summary>
public enum PoolSounds
{
    Menu_Button_Click,
    Menu_Buy_w_Coins,
    Next_Turn,
    Match_Entry_Fee,
    Player_Win,
    Player_Lose,
    Collision_Ball_Ball,
    Collision_Ball_Table,
    Collision_Ball_pocket,
    Collision_Cue_Ball,
    Tournament_Win,
    Tournament_Loss,
    Tournament_Victory
}
