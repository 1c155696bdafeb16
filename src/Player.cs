using Mirror;

public class Player : NetworkBehaviour
{
    public string displayName;
    private string playfabId;

    public void Init(string playfabId, string username)
    {
        this.playfabId = playfabId;
        displayName = username;
    }

    [ClientRpc]
    public void RpcInit(string playfabId, string username)
    {
        // Runs on every client, setting the same name and id there.
        Init(playfabId, username);
    }
}
