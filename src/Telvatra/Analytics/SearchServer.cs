/*
 * Base type for search back ends: Create always returns an ElasticSearchAdaptor, and the protected
 * constructor keeps callers on that factory. CreateIndex wraps one document in a one-element array
 * for CreateIndices, which the base class rejects.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Telvatra.Web;

using Telvatra.Analytics.Adaptors;

namespace Telvatra.Analytics
{
  public class SearchServer
  {
    protected SearchServer()
    {
    }

    public  static SearchServer Create(string endPoint)
    {
      return new ElasticSearchAdaptor(endPoint);
    }

    public class Response : WebResponse
    {
      public struct Item
      {
        public int Status;
      }

      /// <summary>
      /// Filled in bulk-reply order; left empty when the reply could not be parsed.
      /// </summary>
      public List<Item> Items = new List<Item>();
    }

    public virtual void SetOption(string key, object value)
    {
    }

    public virtual void CreateIndices(Dictionary<string, object>[] dataList, Action<Response> responseCallback = null)
    {
      throw new NotImplementedException("Do not use SearchServer class directly. Obtain instance with SearchServer.Create().");
    }

    public void CreateIndex(Dictionary<string, object> data, Action<Response> responseCallback = null)
    {
      this.CreateIndices(new Dictionary<string, object>[] { data }, responseCallback);
    }
  }
}
