/*
 * Receives the completion of an asynchronous server query, checks and decodes the reply, and
 * reports one outcome back to the notifier that issued the query. The request carries a
 * server_cargo_t holding that notifier with the query, time and url it was sent with. notify
 * unpacks the reply text into key/value pairs through parse_keys and requires the echoed query and
 * time to match the cargo. It then verifies an RSA signature with the public key of an embedded
 * certificate, which is loaded on first use. Results arrive in a server_param_t whose typed
 * getters read the parsed keys.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using UnityEngine;
using Facebook;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


/// <summary>
/// Travels with an asynchronous request so the reply handler knows whom to notify and which query
/// and time the reply must echo back.
/// </summary>
class server_cargo_t : async_cargo_t {
	public Notifier notifier;
	public C.SERVER_QUERY query;
	public int time;
	public C.CODE code;
	public string url;

	public server_cargo_t(Notifier _notifier, C.SERVER_QUERY _query, int _time, C.CODE _code, string _url) {
		notifier = _notifier;
		query = _query;
		time = _time;
		code = _code;
		url = _url;
	}
}
public class ServerQuery_Notifier : Notifier {
	/// <summary>
	/// Built by create_certificate the first time a reply passes the query, time and sign checks;
	/// rsa stays null until then.
	/// </summary>
	private X509Certificate2 x509;
	private RSACryptoServiceProvider rsa;
	private HashAlgorithm halg;

	/// <summary>
	/// Key for the XOR pass over the first part of each reply; its characters are reused
	/// cyclically, indexed by position modulo its length.
	/// </summary>
	string xor_key = "XOR_KEY_PLACEHOLDER";
	string certificate_s = "MIID4TCCAsmgAwIBAgIBADANBgkqhkiG9w0BAQUFADCBijELMAkGA1UEBhMCVUsxDjAMBgNVBAgMBVN0YXRlMRYwFAYDVQQHDA1Tb21ld2hlcmVDaXR5MQ8wDQYDVQQKDAZNeVNlbGYxETAPBgNVBAsMCFdoYXRldmVyMQ8wDQYDVQQDDAZteVNlbGYxHjAcBgkqhkiG9w0BCQEWD3VzZXJAZG9tYWluLmNvbTAeFw0xMzAyMjIxMjU0MzJaFw0xNDAyMjIxMjU0MzJaMIGKMQswCQYDVQQGEwJVSzEOMAwGA1UECAwFU3RhdGUxFjAUBgNVBAcMDVNvbWV3aGVyZUNpdHkxDzANBgNVBAoMBk15U2VsZjERMA8GA1UECwwIV2hhdGV2ZXIxDzANBgNVBAMMBm15U2VsZjEeMBwGCSqGSIb3DQEJARYPdXNlckBkb21haW4uY29tMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtWqwoNziBfgV7hzVu7LL6UOqccGUhFzQ4FDuOLiVNbGf+6i7HpziECgX21QmJT0wghKM9kODP0h35MwD9wlOdMyTyWIMgTXBh6LEsMlTURhbq5ifyiCm22dIgCpbbpByBLVHmR7fxbIF/cVgrJmWnFaZaxLuk3588MeauSGBoPP3zQT06ExwsV58JBA3aidhnOOoRYBiwmmG72Es7W7Unb/fNxAQTYSeNFZXzy8+bU+7fa9ec6dAHDSbbv9cH1+atF/bfoA6pfWIkw4opacE56esbGXc0smS6dNPEM19wI4kMgXIIYQ/33T4D7+ZR3QgDP/LdPrv1Pyax7K25WXomQIDAQABo1AwTjAdBgNVHQ4EFgQUe/5m+HMJsSuxED1La7AFAdBRtNYwHwYDVR0jBBgwFoAUe/5m+HMJsSuxED1La7AFAdBRtNYwDAYDVR0TBAUwAwEB/zANBgkqhkiG9w0BAQUFAAOCAQEAawBaasJKxPHjRNZrUoVpBzSSe9xpxDsp9BxsdED3ipaKU2OodIUIcRoLNXnoX1YEghhzyVsgMgZGugfV3c6fMkHiYorxwuDaGVm3rOwpKJWZIkirp3R2KPeBm3qVyOeWrHHAWUXPKwbz3IzUqGQKaaldk1YQIuy3Y00FWZ367frHCExDt9jAe0xUIv06JqCC2kaSEucf8seRLW20sg2DqR06jOpxPDQkkK5VtmFi8gYs0lVE5kD6T6TbBpNWrPCyz5sNYBzBlGrCoifsJiHudZaK3TPzQ1UyW7GJDxjtVY6myfCirzb1x29DtpZrapyKklWqDMdkYeao/QkRKjhyHA==";
	public ServerQuery_Notifier() {}
	public static ServerQuery_Notifier me = new ServerQuery_Notifier();
	/// <summary>
	/// Decodes the base64 certificate text, takes its RSA public key and prepares a SHA1 hash for
	/// signature checks; notify calls it only while rsa is still null.
	/// </summary>
	void create_certificate() {
		byte[] b = Convert.FromBase64String(certificate_s);
		x509 = new X509Certificate2(b);
		if(x509 == null)
			Debug.LogError("x509 failed");
		rsa = x509.PublicKey.Key as RSACryptoServiceProvider;
		if(rsa == null)
			Debug.LogError("rsa failed");
		halg = HashAlgorithm.Create("SHA1");
	}
	/// <summary>
	/// Splits text of the form key=value&amp;key=value into sp_keys, trimming both sides; pieces
	/// without both a key and a value are skipped. Because the '=' split drops empty entries,
	/// anything after a second '=' in a pair is lost, which strips base64 padding from sign; notify
	/// restores that padding. Values other than sign are URL-unescaped.
	/// </summary>
	void parse_keys(Dictionary<string, string> sp_keys, string text, C.SERVER_QUERY query) {
		string[] ps = text.Split(new char[]{'&'}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string p in ps) {
			string[] kp = p.Split(new char[]{'='}, System.StringSplitOptions.RemoveEmptyEntries);
			if(kp == null || kp.Length < 2)
				continue;
			string key = kp[0].Trim();
			string value = kp[1].Trim();
			if(key != "sign")
				value = WWW.UnEscapeURL(value);

			// A repeated key is kept under the first free numbered name: a second "a" becomes
			// "a1", a third "a2", so the earliest value stays under the plain key.
			string existing;
			if(sp_keys.TryGetValue(key, out existing)) {
				Console.echo("*** error in the reply - conflict: " + key + "=" + existing + " <-> " + value + ". query=" + query.ToString());
				int i = 1;
				while(true) {
					if(sp_keys.TryGetValue(key + i, out existing)) {
						i++;
					} else {
						sp_keys.Add(key + i, value);
						break;
					}
				}
			} else {
				sp_keys.Add(key, value);
			}
		}
	}
	/// <summary>
	/// Handles only ASYNC_QUERY_COMPLETED with code SERVER_RESPONCE; other messages are ignored and
	/// the result is 0 in every case. Each path through a handled reply sends one message to
	/// sc.notifier with reply_params: SERVER_NETWORK_ERROR, SERVER_REPLY_ERROR,
	/// SERVER_REPLY_CORRUPTED or SERVER_REPLY_OK.
	/// </summary>
	public override int notify(NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED, owner_t owner = null, int param = 0, notify_param_t nparam = null) {
		switch(notify_message) {
		case NOTIFY_MESSAGE.ASYNC_QUERY_COMPLETED:
			switch(notify_code) {
			case C.CODE.SERVER_RESPONCE:
				async_notify_param_t async_params = (async_notify_param_t)nparam;
				server_cargo_t sc = (server_cargo_t)async_params.cargo;
				server_param_t reply_params = new server_param_t();
				reply_params.query = sc.query;
				reply_params.time = sc.time;

				if(async_params.www.error != null) {
					Console.echo(">> server reply received: " + sc.query + " error: " + async_params.www.error);
					Console.echo("*** Network Error=" + async_params.www.error + " Query=" + reply_params.query);
					sc.notifier.notify(NOTIFY_MESSAGE.SERVER_NETWORK_ERROR, C.CODE.UNDEFINED, null, 0, reply_params);
				} else {
					// text is az + sign
					if(async_params.www.text.IndexOf("***") == 0) {
						Console.echo("*** Query can not be processed by server. Query=" + reply_params.query + " Error=" + async_params.www.text + " URL=" + sc.url);
						sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_ERROR, C.CODE.UNDEFINED, null, 0, reply_params);
					} else {
						// A reply starts with an 8-character decimal length N of the encoded part;
						// text shorter than 8 characters gives an empty prefix, which fails to
						// parse and is reported as a reply error.
						string ls = async_params.www.text.Length < 8 ? string.Empty : async_params.www.text.Substring(0, 8);
						int length = 0;
						if(!int.TryParse(ls, out length)) {
							Console.echo("*** Reply corrupted: " + async_params.www.text);
							sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_ERROR, C.CODE.UNDEFINED, null, 0, reply_params);
						} else {
							int total_length = async_params.www.text.Length;
							// Example: prefix "00000012" gives N=12, so the text must be at least
							// 20 characters; characters 8 to 19 are the encoded part and
							// everything after them is the plain part.
							if(total_length < length + 8) {
								sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_CORRUPTED, C.CODE.UNDEFINED, null, 0, reply_params);
							} else {
								string szb64 = async_params.www.text.Substring(8, length);
								string sr64 = async_params.www.text.Substring(8 + length);

								// Each character is XORed with the key character at the same index
								// modulo the key length, recovering the first part of the
								// key/value text.
								StringBuilder sb = new StringBuilder();
								for(int i=0;i<szb64.Length;i++) {
									int val = szb64[i];
									int key = xor_key[i % xor_key.Length];
									int decoded = val ^ key;
									char v = (char)(decoded);
									sb.Append(v);
								}
								string sz = sb.ToString();

								// The decoded part is parsed first, so on a duplicate key its
								// value keeps the plain name and the plain part's value gets a
								// numbered name.
								reply_params.keys = new Dictionary<string, string>();
								parse_keys(reply_params.keys, sz, reply_params.query);
								parse_keys(reply_params.keys, sr64, reply_params.query);

								string sign = reply_params.get_string("sign");
								string rq_query = reply_params.get_string("query");
								int rq_time = reply_params.get_int("time");

								// The reply must echo the exact query name and time of the
								// request; a missing time reads as 0 and a missing sign reads as
								// empty, which fails the check.
								bool query_is_valid = rq_query == sc.query.ToString();
								bool time_is_valid = rq_time == sc.time;
								bool valid_sign_present = sign != string.Empty;
								if(!query_is_valid || !time_is_valid || !valid_sign_present) {
									// somefin bad happened
									Console.echo("*** server reply corrupted: query=" + query_is_valid + " time=" + time_is_valid + " sign=" + valid_sign_present);
									if(!time_is_valid)
										Console.echo("*** time mismatch: " + rq_time + " vs " + sc.time);
									sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_CORRUPTED, C.CODE.UNDEFINED, null, 0, reply_params);
								} else {
									// quick/dirty base64 repair on length
									int rest = sign.Length % 4;
									// Pads sign with '=' up to a multiple of 4 characters, because
									// parse_keys cut the padding off: 342 characters leave rest 2,
									// so two '=' are appended to make 344.
									if(rest != 0) {
										for(int i=0; i<4-rest; i++)
											sign = sign + "=";
									}

									byte[] signature = Convert.FromBase64String(sign);
									// The signed message is the decoded part up to and including
									// its last '&'; text after that '&' is not covered, and with
									// no '&' t is -1 and the message is empty.
									int t = sz.LastIndexOf('&');
									string message = sz.Substring(0, t+1);
									byte[] encoded = Encoding.UTF8.GetBytes(message);
									// Reached only by a reply that passed the query, time and sign
									// checks, so the certificate is loaded once, on the first such
									// reply.
									if(rsa == null)
										create_certificate();

									// Verifies the SHA1 RSA signature of the UTF-8 message bytes
									// against the certificate's public key.
									bool valid_signature = rsa.VerifyData(encoded, halg, signature);
									if(!valid_signature) {
										Console.echo("*** signature invalid");
										sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_CORRUPTED, C.CODE.UNDEFINED, null, 0, reply_params);
									} else {
										sc.notifier.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, reply_params);
									}
								}
							}
						}
					}
				} // error present
		
				break;
		
			}
		
 			break;
		
		} // anything
		
		return 0;
	}
}

/// <summary>
/// Reply data handed to the querying notifier: the query and time it was sent with and the parsed
/// keys, which stay null unless the reply got as far as parsing.
/// </summary>
public class server_param_t : notify_param_t {
	public C.SERVER_QUERY query;
	public int time;
	public Dictionary<string, string> keys;

	public server_param_t() {}
	/// <summary>
	/// Missing keys give string.Empty, which is how notify detects an absent sign.
	/// </summary>
	public string get_string(string k) {
		string v;
		if(!keys.TryGetValue(k, out v))
			return string.Empty;
		return v;
	}
	/// <summary>
	/// Returns def when the key is missing or its value is not an integer.
	/// </summary>
	public int get_int(string k, int def = 0) {
		string v;
		if(!keys.TryGetValue(k, out v))
			return def;
		int r;
		if(int.TryParse(v, out r))
			return r;
		return def;
	}
	/// <summary>
	/// Returns 0 for a missing key but, unlike get_int, has no fallback for present text:
	/// uint.Parse throws on text that is not an unsigned integer.
	/// </summary>
	public uint get_uint(string k) {
		string v;
		if(!keys.TryGetValue(k, out v))
			return 0;
		return uint.Parse(v);
	}
	/// <summary>
	/// Parses with the invariant culture so a '.' decimal point is read the same under every
	/// locale; def applies only to a missing key.
	/// </summary>
	public float get_float(string k, float def = 0) {
		string v;
		if(!keys.TryGetValue(k, out v))
			return def;
		return float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
	}
	public double get_double(string k) {
		string v;
		if(!keys.TryGetValue(k, out v))
			return 0.0f;
		return double.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
	}
	/// <summary>
	/// Reads the value as hex digit pairs with an optional leading "0x"; an empty or missing value
	/// returns null. Example: "0x0A1B" starts at index 2 with length (6-2)/2 = 2, giving bytes 0x0A
	/// and 0x1B.
	/// </summary>
	public byte[] get_byte_array(string k) {
		string v = get_string(k);
		if(v == string.Empty)
			return null;
		int i = v.IndexOf("0x") == 0 ? 2 : 0;
		int result_len = (v.Length - i) / 2;

		byte[] res = new byte[result_len];

		int j = 0;
		while(i < v.Length) {
			string sub = v.Substring(i, 2);
			res[j] = byte.Parse(sub, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
			i += 2;
			j++;
		}
		return res;
	}
	/// <summary>
	/// Logs the parsed keys except sign, email and time.
	/// </summary>
	public void dump() {
		Console.echo(query.ToString() + " reply dump:");
		foreach(KeyValuePair<string, string> pair in keys) {
			if(pair.Key == "sign" || pair.Key == "email" || pair.Key == "time")
				continue;
			Console.echo("  " + pair.Key + " = " + pair.Value);
		}
	}
}
