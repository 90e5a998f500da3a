/*
 * Sends GET requests to the base API URL plus a sub path and escaped query arguments, running them
 * as a coroutine on the app's MonoBehaviour, and parses the reply body as JSON into T. The
 * completion callback runs only when the request has no error and parsing yields a non-null
 * object; otherwise nothing is called back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PelnoNor.BrareLinServer
{
  public class LRServerApi
  {
    public static string BaseServerApiURL = @"https://api-server.example/api/";

    public static void MakeRequest<T>( string subUrl, Dictionary<string, object> queryArgs, Action<T> onComplete )
      where T : class
    {
      Utils.BaseApp.current.StartCoroutine( MakeRequest_Coroutine( subUrl, queryArgs, onComplete ) );
    }

    public static IEnumerator MakeRequest_Coroutine<T>( string subUrl, Dictionary<string, object> queryArgs, Action<T> onComplete )
      where T : class
    {
      var queryString = new StringBuilder( "?" );

      if( queryArgs != null )
      {
        foreach( var qArg in queryArgs )
        {
          queryString
            .Append( WWW.EscapeURL( qArg.Key ) )
            .Append( '=' )
            .Append( WWW.EscapeURL( qArg.Value.ToString() ) )
            .Append( '&' );
        }
      }

      // Drops the trailing '&', or the lone '?' when there are no arguments.
      queryString.Length--; // remove last '&'

      string url = string.Concat( BaseServerApiURL, subUrl, queryString );
      var www = new WWW( url );

      yield return www;

      if( string.IsNullOrEmpty( www.error ) )
      {
        T result = null;

        try
        {
          result = JsonUtility.FromJson<T>( www.text );
        }
        catch( Exception exception )
        {
          Debug.LogException( exception );
        }

        if( result != null )
          onComplete( result );
      }
    }
  }
}
