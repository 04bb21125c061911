/*
 * Runs web requests in the background and reports each one as it completes. add_query starts a WWW
 * request, a POST when a form is given, and stores it with its notifier, code and cargo. update
 * polls the list and hands ASYNC_QUERY_COMPLETED, with the WWW and cargo, to that notifier once
 * the request is done.
 */
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
public class async_query_t
{
	public	Notifier			notifier;
	public	C.CODE				code;
	public	WWW					www;
	public	async_cargo_t		cargo;
	//http://unity3d.com/support/documentation/ScriptReference/WWW-ctor.html

	public	async_query_t(Notifier _notifier, string _url, C.CODE _code, WWWForm form, async_cargo_t _cargo)
	{
		notifier = _notifier;
		www = (form != null) ? new WWW(_url, form) : new WWW(_url);  
		code = _code;
		cargo = _cargo;
	}
};

//-----------------------------------------------------------------------------
public class async_notify_param_t : notify_param_t
{
	public WWW				www;
	public async_cargo_t	cargo;

	public async_notify_param_t(WWW _www, async_cargo_t _cargo) { www = _www; cargo = _cargo; }
};

//-----------------------------------------------------------------------------
public class async_cargo_t {}


//-----------------------------------------------------------------------------
public class async_downloader_t
{
	int update_frame;
	public List<async_query_t> queries = new List<async_query_t>();
	public static async_downloader_t me = new async_downloader_t();


	//-------------------------------------------------------------------------
	public void add_query(Notifier notifier, string url, C.CODE code, WWWForm form, async_cargo_t cargo)
	{
		queries.Add( new async_query_t(notifier, url, code, form, cargo) );
	}

	//-------------------------------------------------------------------------
	public void update()
	{
		// note: no need to update more than one time per frame
		if (update_frame == Time.frameCount) return;
		update_frame = Time.frameCount;

		for (int i=0; i<queries.Count; )
		{
			async_query_t q = queries[i];
			if (q.www.isDone)
			{
				// The query is removed before notifying and i is not advanced, so the next entry
				// moves into slot i and is not skipped. A query the notifier adds during the call
				// is appended and polled in this same pass.
				queries.RemoveAt(i);
				q.notifier.notify(NOTIFY_MESSAGE.ASYNC_QUERY_COMPLETED, q.code, null, 0, new async_notify_param_t(q.www, q.cargo));
			}
			else ++i;
		}
	}
};
