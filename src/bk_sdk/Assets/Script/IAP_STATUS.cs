/// <summary>
/// Holds one store purchase result, filled by reset from a |-separated string. Fields missing at
/// the end read as empty. A first field of OK gives KONG_PENDING and anything else gives FAILED. A
/// product id that starts with MonetizationWrapper.baseIAPId loses that prefix in unique_id: with
/// prefix p_, the id p_coins gives coins. transaction_status_id repeats the receipt.
/// </summary>
public class IAP_STATUS
{
	public enum STATUS
	{
		NULL,
		FAILED,
		KONG_PENDING
	}

	public enum TYPE
	{
		PURCHASE,
		RESTORE
	}

	public STATUS status = STATUS.NULL;
	public TYPE type;

	public string full_id;
	public string unique_id;
	public string google_receipt;
	public string google_signature;
	public string transaction_analytics_id;
	public string transaction_status_id;

	//---------------------------
	// STATUS|TYPE|productId|orderId|receipt|signature, sent by the store
	public void reset(string statusString)
	{
		string[] fields = statusString.Split('|');

		status = Field(fields, 0) == "OK" ? STATUS.KONG_PENDING : STATUS.FAILED;
		type = Field(fields, 1) == "RESTORE" ? TYPE.RESTORE : TYPE.PURCHASE;
		full_id = Field(fields, 2);
		unique_id = full_id.StartsWith(MonetizationWrapper.baseIAPId) ? full_id.Substring(MonetizationWrapper.baseIAPId.Length) : full_id;
		transaction_analytics_id = Field(fields, 3);
		google_receipt = Field(fields, 4);
		google_signature = Field(fields, 5);
		transaction_status_id = google_receipt;
	}

	static string Field(string[] fields, int index)
	{
		return index < fields.Length ? fields[index] : string.Empty;
	}
}
