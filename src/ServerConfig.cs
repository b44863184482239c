/// <summary>
/// Server configuration class.
/// </summary>

public class ServerConfig
{

    /// <summary>
    /// Holds no settings; the constructor does nothing.
    /// </summary>
    public ServerConfig()
    {
	}
}
