/// <summary>
/// Timing of one finished HTTP request; path is the part after "/api/" without parameters.
/// </summary>
public class RequestStatDTO
{
    public string path;
    public int retries;
    public float seconds;
}
