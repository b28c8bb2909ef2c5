// Result of a master-server call: type None = success; otherwise what failed, with the server's message.
public class Error
{
    public enum EType
    {
        None,
        Network,
        Server,
        Parse
    }

    public EType type;
    public int code;
    public string debugMessage = "";
    public string guiMessage = "";

    public Error()
    {
    }

    public Error(EType type, int code, string debugMessage, string guiMessage)
    {
        this.type = type;
        this.code = code;
        this.debugMessage = debugMessage ?? "";
        this.guiMessage = guiMessage ?? "";
    }

    public override string ToString()
    {
        return type == EType.None ? "None" : type + " " + code + ": " + debugMessage;
    }
}
