using System;
using System.Text;

namespace Mimevel.CRM.SDK.Callback;

/// <summary>
/// Validates the credentials a forwarded callback carries: Basic, a named header or a named query parameter.
/// </summary>
/// <remarks>
/// The check is evaluated per request against the configured credentials.
/// </remarks>
public class CallbackAuthValidator
{
	/// <summary>
	/// The mode is trimmed and lowercased once here, so IsValid can compare exact lowercase
	/// strings.
	/// </summary>
	private readonly string _mode;
	private readonly string _name;
	private readonly string _key;

	public CallbackAuthValidator(string mode, string name, string key)
	{
		// A null mode becomes "none", and any mode the switch does not know accepts every request.
		_mode = (mode ?? "none").Trim().ToLowerInvariant();
		// Name and key are stored as given; IsValid checks that a header or query name is not
		// empty.
		_name = name;
		_key = key;
	}

	/// <summary>The normalised mode - none, basic, header or query.</summary>
	public string Mode => _mode;

	/// <summary>True when the provider sends credentials and the consumer has to check them.</summary>
	public bool RequiresCredentials =>
		_mode == "basic" || _mode == "header" || _mode == "query";

	/// <param name="header">The request's first value for a header name, or null when absent.</param>
	/// <param name="query">The request's value for a query parameter name, or null when absent. Optional.</param>
	public bool IsValid(Func<string, string?> header, Func<string, string?>? query = null) => _mode switch
	{
		"basic" => IsValidBasic(header?.Invoke("Authorization"), _name, _key),
		"header" => !string.IsNullOrEmpty(_name) && Matches(header?.Invoke(_name), _key),
		"query" => !string.IsNullOrEmpty(_name) && Matches(query?.Invoke(_name), _key),
		_ => true
	};

	/// <summary>
	/// True when the request carries "Authorization: Basic " base64("&lt;name&gt;:&lt;key&gt;"). Parsed with Convert.FromBase64String directly.
	/// </summary>
	public static bool IsValidBasic(string? authorizationHeader, string? name, string? key)
	{
		// The scheme is matched case-insensitively, so "basic " also passes.
		if (string.IsNullOrWhiteSpace(authorizationHeader) ||
			!authorizationHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		// The Trim allows extra spaces after the scheme.
		string encoded = authorizationHeader.Substring("Basic ".Length).Trim();
		string decoded;
		try
		{
			// Decoding as ASCII turns any non-ASCII byte into '?', so such credentials cannot
			// match.
			decoded = Encoding.ASCII.GetString(Convert.FromBase64String(encoded));
		}
		catch (FormatException)
		{
			// Bad base64 means a failed check, not an exception.
			return false;
		}

		// The comparison stays ordinal - the key is a secret.
		return Matches(decoded, name + ':' + key);
	}

	/// <summary>Constant-time: a plain == short-circuits at the first differing character and leaks timing.</summary>
	private static bool Matches(string? supplied, string? expected)
	{
		// A missing value on either side never matches, even when both are null.
		if (supplied is null || expected is null)
		{
			return false;
		}

		// Different lengths already make diff non-zero; the loop still runs over the shorter
		// length, so the timing depends only on length.
		int diff = supplied.Length ^ expected.Length;
		for (int i = 0; i < supplied.Length && i < expected.Length; i++)
		{
			diff |= supplied[i] ^ expected[i];
		}

		return diff == 0;
	}
}
