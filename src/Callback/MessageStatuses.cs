namespace Mimevel.CRM.SDK.Callback;

/// <summary>
/// The lowercase message status values, and their order in a message's lifecycle.
/// </summary>
public static class MessageStatuses
{
	public const string Queued = "queued";
	public const string Sent = "sent";
	public const string Delivered = "delivered";
	public const string Read = "read";
	public const string Failed = "failed";
	public const string Offer = "offer";
	public const string Completed = "completed";
	public const string Signed = "signed";
	public const string Bounced = "bounced";
	public const string Complained = "complained";

	/// <summary>
	/// The lifecycle rank of a status, compared case-insensitively: queued 1, sent 2, delivered 3, read 4,
	/// and 5 for failed, bounced and complained. Any other or missing status ranks 0.
	/// </summary>
	public static int Rank(string? status)
	{
		// Null and empty both rank 0, the same as an unknown status.
		if (string.IsNullOrEmpty(status))
		{
			return 0;
		}

		// Lowercasing lets "SENT" match; the constants must stay lowercase for this switch to
		// work.
		switch (status.ToLowerInvariant())
		{
			case Queued:
				return 1;
			case Sent:
				return 2;
			case Delivered:
				return 3;
			case Read:
				return 4;
			// The failure statuses outrank read, so a later failure replaces any progress status.
			// Offer, completed and signed are not listed, so they rank 0.
			case Failed:
			case Bounced:
			case Complained:
				return 5;
			default:
				return 0;
		}
	}
}
