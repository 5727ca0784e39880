using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Networking;
using UniRx;

/// <summary>
/// UnityWebRequest as an observable: one request per subscription, sent and watched by a
/// coroutine on the frame loop. A network or HTTP error arrives as UnityWebRequestErrorException.
/// </summary>
public static class ObservableUnityWebRequest
{
    public static IObservable<UnityWebRequest> GetWWW(string url, Dictionary<string, string> headers)
    {
        return Observable.FromCoroutine<UnityWebRequest>((observer, cancellation) =>
            Fetch(UnityWebRequest.Get(url), headers, observer, cancellation));
    }

    public static IObservable<UnityWebRequest> PostWWW(string url, Dictionary<string, string> headers, Dictionary<string, string> formFields)
    {
        return Observable.FromCoroutine<UnityWebRequest>((observer, cancellation) =>
            Fetch(UnityWebRequest.Post(url, formFields ?? new Dictionary<string, string>()), headers, observer, cancellation));
    }

    private static IEnumerator Fetch(UnityWebRequest request, Dictionary<string, string> headers, IObserver<UnityWebRequest> observer, CancellationToken cancellation)
    {
        if (headers != null)
        {
            foreach (var header in headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
        }
        var operation = request.SendWebRequest();
        while (!operation.isDone)
        {
            if (cancellation.IsCancellationRequested)
            {
                request.Abort();
                yield break;
            }
            yield return null;
        }
        if (!string.IsNullOrEmpty(request.error))
        {
            observer.OnError(new UnityWebRequestErrorException(request));
            yield break;
        }
        observer.OnNext(request);
        observer.OnCompleted();
    }
}

/// <summary>
/// A UnityWebRequest that ended with a network or HTTP error; the message is the request's error
/// text, and for an HTTP error it starts with the status code ("404 Not Found").
/// </summary>
public class UnityWebRequestErrorException : Exception
{
    public UnityWebRequestErrorException(UnityWebRequest request)
        : base(request.isHttpError ? request.error.Replace("HTTP/1.1 ", "") : request.error)
    {
    }
}
