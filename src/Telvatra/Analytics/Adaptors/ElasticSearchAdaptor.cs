/*
 * Sends documents to an Elasticsearch bulk endpoint from one background thread. CreateIndices
 * gives each document a fresh GUID, packs the call into a ServerCallInfo, queues it under
 * queueLock and pulses the worker. SendThread dequeues one call at a time and builds a
 * newline-delimited _bulk body of create actions aimed at a per-day index. It POSTs the body and
 * reports the status, headers, body and per-item statuses, or the exception, through the caller's
 * callback on the worker thread. The finalizer ends the loop by setting killThread and pulsing the
 * same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;

namespace Telvatra.Analytics.Adaptors
{
  public class ElasticSearchAdaptor : SearchServer
  {
    /// <summary>
    /// Index-name prefix placed before the date; set directly or through SetOption with
    /// Option.PREFIX.
    /// </summary>
    public string Prefix = string.Empty;

    /// <summary>
    /// Base URL; "/_bulk" is appended to it for every request.
    /// </summary>
    private string endPoint;

    private System.Threading.Thread thread;

    /// <summary>
    /// Checked once per loop iteration by SendThread; set only by the finalizer.
    /// </summary>
    private bool killThread;

    /// <summary>
    /// Guards requestQueue and is the monitor the worker waits on and producers pulse.
    /// </summary>
    private readonly object queueLock = new object();

    private Queue<ServerCallInfo> requestQueue = new Queue<ServerCallInfo>();

    private class ServerCallInfo
    {
      public List<string> Uids; // these are the document IDs in the index
      /// <summary>
      /// DataList[i] is sent with Uids[i] as its _id, so both lists must have the same length.
      /// </summary>
      public Dictionary<string, object>[] DataList;
      /// <summary>
      /// Never null once queued, because CreateIndices substitutes a no-op; invoked on the worker
      /// thread.
      /// </summary>
      public Action<Response> Callback;
    }

    public class Option
    {
      public const string PREFIX = "prefix";
    }

    public ElasticSearchAdaptor(string endPoint)
    {
      this.endPoint = endPoint;

      // The worker starts in the constructor, so queued calls are sent without any separate start
      // call.
      this.thread = new Thread(this.SendThread);
      // As a background thread it does not keep the process alive at exit.
      this.thread.IsBackground = true;
      this.thread.Start();
    }

    ~ElasticSearchAdaptor()
    {
      this.killThread = true;

      lock (this.queueLock)
      {
        // Wakes the worker if it is blocked in Monitor.Wait so that it can see killThread.
        Monitor.Pulse(this.queueLock);
      }

      // Blocks until the worker leaves its loop.
      this.thread.Join();
    }

    public override void SetOption(string key, object value)
    {
      switch(key)
      {
        // Unknown keys are ignored; a non-string value for "prefix" makes the cast throw
        // InvalidCastException.
        case Option.PREFIX : this.Prefix = (string)value; break;
      }
    }

    private void SendThread()
    {
      while (!this.killThread)
      {
        ServerCallInfo nextCall;

        // Pop the next request off of the queue


        lock (this.queueLock)
        {
          // Waits only when the queue is empty; a pulse from CreateIndices or the finalizer
          // releases it, and the dequeue follows under the same lock.
          if (this.requestQueue.Count == 0)
            Monitor.Wait(this.queueLock);

          nextCall = this.requestQueue.Dequeue();
        }


        // Process it.
        Response response = new Response();
        try
        {
          string dataString = string.Empty;

          for (int i = 0; i < nextCall.DataList.Length; ++i)
          {
            Dictionary<string, object> requestCommand = new Dictionary<string, object>();

            Dictionary<string, object> action = new Dictionary<string, object>();
            // Time is taken per document, so documents in one batch sent around midnight UTC can
            // land in different daily indices. With Prefix "app" the names look like
            // app-YYYY.MM.DD, with a four-digit year and two-digit month and day.
            DateTime now = DateTime.UtcNow;

            // We create a separate index for each year/month/day.
            action["_index"] = string.Format("{0}-{1:0000}.{2:00}.{3:00}", this.Prefix, now.Year, now.Month, now.Day);
            action["_type"] = "logs";
            action["_id"] = nextCall.Uids[i];

            // A "create" action adds the document under the given _id, and because every document
            // gets a fresh GUID, each one is new.
            requestCommand["create"] = action;


            // Since multiple requests can be packed into one big data blob, we need to compact
            // the json string so we cannot have any line breaks.


            string js = Telvatra.Web.Json.Serialize(nextCall.DataList[i]);
            dataString += Telvatra.Web.Json.Serialize(requestCommand).Replace('\n', ' ') + "\n"; // Put the data command here
            // Each document is an action line followed by a source line, and the body ends with a
            // newline after the last document, as the bulk API requires.
            dataString += js + "\n"; // Put the data here
          }

          string endPointWithCommand = string.Format("{0}/_bulk", this.endPoint);

          WebRequest request = WebRequest.Create(endPointWithCommand);
          request.Method = "POST";

          {
            // Disposing the request stream closes it before GetResponse is called.
            using (Stream requestStream = request.GetRequestStream())
            {
              byte[] byteData = Encoding.UTF8.GetBytes(dataString);
              requestStream.Write(byteData, 0, byteData.Length);
            }
          }

          // Actually make the request.
          HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();

          // Now read the response and store it in our results
          {
            using (StreamReader responseStream = new StreamReader(httpWebResponse.GetResponseStream()))
            {
              string res = responseStream.ReadToEnd();

              response.ReponseCode = (int)httpWebResponse.StatusCode;

              // Copy the headers over
              response.Headers = new Dictionary<string, string>();
              foreach (string key in httpWebResponse.Headers.Keys)
                response.Headers[key] = httpWebResponse.Headers[key];

              response.Response = res;

              // Parse the Elasticsearch specific reponse
              try
              {
                // The bulk reply has an "items" array with one entry per action in request order,
                // each keyed by the action name, so Items[i] matches DataList[i]. Any mismatch in
                // shape throws and is swallowed here, leaving Items partly filled while the code,
                // headers and body stay set.
                response.ReponseObject = (Dictionary<string, object>)Telvatra.Web.Json.Deserialize(res);
                List<object> items = (List<object>)response.ReponseObject["items"];

                foreach(Dictionary<string, object> item in items)
                {
                  Dictionary<string, object> itemData = (Dictionary<string, object>)item["create"];

                  Response.Item responseItem;
                  responseItem.Status = Convert.ToInt32(itemData["status"]);


                  response.Items.Add(responseItem);
                }
              }
              catch
              {
                // We don't care if this parse fails.
              }

            }

            // Runs on the worker thread; the callback has to hand work to other threads itself if
            // it needs to.
            nextCall.Callback(response);
          }
        }
        catch (Exception ex)
        {
          // Any failure in building, sending or reading reaches the callback through
          // response.Exception instead of stopping the worker loop. This includes the WebException
          // that GetResponse throws for error HTTP status codes.
          response.Exception = ex;
          nextCall.Callback(response);
        }
      }
    }

    public override void CreateIndices(Dictionary<string, object>[] dataList, Action<Response> responseCallback = null)
    {
      // The no-op substitute lets SendThread call Callback without null checks.
      if (responseCallback == null)
        responseCallback = new Action<Response>((x) => { });

      ServerCallInfo callInfo = new ServerCallInfo();
      callInfo.DataList = dataList;
      callInfo.Callback = responseCallback;
      callInfo.Uids = new List<string>();

      // One GUID per document, in dataList order; an empty array queues a call whose body is
      // empty.
      for (int i = 0; i < dataList.Length; ++i)
      {
        Guid guid = Guid.NewGuid();
        callInfo.Uids.Add(guid.ToString());
      }


      lock (this.queueLock)
      {
        this.requestQueue.Enqueue(callInfo);
        Monitor.Pulse(this.queueLock); // Notify the thread that there is something to do.
      }
    }
  }
}
