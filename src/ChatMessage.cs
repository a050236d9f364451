/*
 * Chat message model whose fields map to server keys through Serializable attributes. Post checks
 * the required fields, serializes the model and sends it to the addChatMessage endpoint, passing
 * only the network status back to its caller.
 */
using System.Collections.Generic;

public class ChatMessage : ModelBase
{
    [Serializable("chat_message_uuid", Serializable.Mode.DownOnly)]
    public string uuid;

	[Serializable("author_uuid")]
    public string authorUUID;

	[Serializable("match_uuid")]
    public string matchUUID;

	[Serializable("content")]
    public string message;

	[Serializable("dt_stamp", Serializable.Mode.DownOnly)]
    public System.DateTime? timestamp;

    public ChatMessage(Dictionary<string, object> dict)
        : base(dict)
    {
    }

    public void Post(SuccessfulCompletionCallback callback)
    {
        // An empty message, match or author fails at once with NetworkStatus.Failed, and no
        // request is sent.
        if (!Melvenex.Assert.IsNotNullOrEmpty(message, string.Empty) ||
            !Melvenex.Assert.IsNotNullOrEmpty(matchUUID, string.Empty) ||
            !Melvenex.Assert.IsNotNullOrEmpty(authorUUID, string.Empty))
        {
            callback(NetworkStatus.Failed);
            return;
        }

        var payload = this.SerializableFields();

        // The response dictionary is dropped; the callback receives only the status.
        LanroRiaClient.RequestFinished onPost = delegate(NetworkStatus networkStatus, Dictionary<string, object> response)
        {
            callback(networkStatus);
        };
        // The true argument makes this an OAuth-signed request.
        LanroRiaClient.Instance.Post("addChatMessage/", payload, true, onPost);
    }
}
