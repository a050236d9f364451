/*
 * Sends a Google purchase to the game server for verification and reports the result as a (valid,
 * status) pair. Guests are answered at once with (true, 1), and users with no uuid get (false, -1)
 * without any request.
 */
using System;
using System.Collections.Generic;
using Prime31;

public class IAPReceiptValidator
{
	private ReceiptValidateRequestFinished _callback;

	public void ValidateTransaction(GooglePurchase transaction, ReceiptValidateRequestFinished callback)
	{
		if (Session.Instance.IsGuest) {
			callback(true, 1);
			return;
		}
		if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
			callback(false, -1);		
		else
		{
			var body = new Dictionary<string, object>();
			body.Add("package", transaction.originalJson);
			body.Add("product_id", transaction.productId);
			Post(body, callback);
		}
	}
	
	
	 /// <summary>
	 /// The completion is stored in a field that the response handler reads, so a second Post on
	 /// the same instance before the reply arrives replaces the first callback.
	 /// </summary>
	 public void Post(Dictionary<string, object> body, ReceiptValidateRequestFinished completion)
    {
    	_callback = completion;
		Action<LanroRia.JsonResponse> posted = (response) => {
			this.HandlePostResponse(response.Data, this._callback);
		};
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest ("purchaseItem", body);
		LanroRia.Client.MakeRequest (request, posted, false);
    }
    
    protected void HandlePostResponse(Dictionary<string, object> response, ReceiptValidateRequestFinished completion)
    {
        bool isValid = false;
        // Defaults apply to any field the response lacks; for example, a reply of {"valid": true}
        // with no status reports (true, -99).
        int status = -99;
        
        if (response != null && response.ContainsKey<bool>("valid")) isValid = (bool)response["valid"];        
        if (response != null && response.ContainsKey<long>("status")) status = Convert.ToInt32(response["status"]);
        
        completion(isValid, status);
    }
    
    
    /// <summary>
    /// Appends the given path to the base server URL under the API prefix.
    /// </summary>
    private string CreateURL(string path)
    {
        return Global.LanroRiaURL + "/api/v2.8/" + path;
    }
    
	private byte[] CreateBodyData(Dictionary<string, object> bodyDict)
    {
        // A null dictionary is serialized as an empty JSON object.
        if (bodyDict == null) bodyDict = new Dictionary<string, object>();
        string bodyString = MiniJSON.Json.Serialize(bodyDict);
        return StringByteArrayConverter.StringToByteArray(bodyString, false);
    }
    
    private Dictionary<string, string> CreateHeaders()
    {
        Dictionary<string,string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        headers.Add("Accept", "application/json");
        
        return headers;
    }
    
    public delegate void ReceiptValidateRequestFinished(bool valid, int status);

}
