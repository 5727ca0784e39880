using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;


using BestHTTP;
using HTTPStatusCode = BestHTTP.HTTPStatusCode;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class AssetLoader : SingletonMonoBehaviour<AssetLoader>
{
    Dictionary<string, Texture2D> _textureCache = new Dictionary<string, Texture2D>();
    Dictionary<Component, string> _waitingImageComponents = new Dictionary<Component, string>();

    private void Start()
    {
    }

    void SetColor(Component image, Color color)
    {
        if (image is Image)
        {
            (image as Image).color = color;
        }
        else if (image is RawImage)
        {
            (image as RawImage).color = color;
        }
        else if (image is SpriteRenderer)
        {
            (image as SpriteRenderer).color = color;
        }
        else if (image is UI_GraphicDeform)
        {
            (image as UI_GraphicDeform).color = color;
        }

    }

    void SetTexture(Component image, Texture2D texture)
    {
        if (image is Image)
        {
            (image as Image).sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        else if (image is RawImage)
        {
            (image as RawImage).texture = texture;
        }
        else if (image is SpriteRenderer)
        {
            (image as SpriteRenderer).sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        else if (image is UI_GraphicDeform)
        {
           (image as UI_GraphicDeform).texture = texture;
        }
    }

    // 事前処理
    // ---
    IEnumerator CoLoadTexture(string fileName)
    {
        if (_textureCache.ContainsKey(fileName))
        {
            // キャッシュまで行っているけど読み込めていない場合
            if (_textureCache[fileName] == null)
            {
                yield return new WaitUntil(() => _textureCache[fileName] != null);
            }
            // キャッシュ読み取り成功時
            yield break;
        }

        // 指定したURIを取得し，HTTPResponse型で返却する
        string uri = Configs.STRAGE_URI + "Textures/" + fileName;
        Debug.Log("<color=\"purple\">" + uri + "</color>");

        using (HTTPRequest request = new HTTPRequest(new Uri(uri)))
        {
            request.Send();

            yield return request; // wait until the request finishes

            // 応答OK?
            if (!HTTPUtil.StatusCheck(request, request.Response))
            {
                Debug.LogError(
                    "Error " +
                    HTTPUtil.GetErrorMessage(request.Response) +
                    " url=[" +
                    request.Uri +
                    "]");
            }
            // 取得したデータをキャッシュ
            else
            {
                _textureCache[fileName] = request.Response.DataAsTexture2D;
            }
        }

    }

    IEnumerator CoSetTexture<TImage>(IObserver<Unit> observer, string fileName, ImageSize size, TImage image)  where TImage:Component
    {
      if (size != ImageSize.UnSpecified)
        {
            fileName = string.Format(fileName, size.ToString());
        }

        _waitingImageComponents[image] = fileName;

        if (!_textureCache.ContainsKey(fileName) || _textureCache[fileName] == null)
        {
            SetColor(image, Color.black);
            yield return CoLoadTexture(fileName);
        }
        if (_textureCache.ContainsKey(fileName) && _waitingImageComponents.ContainsKey(image) && _waitingImageComponents[image] == fileName)
        {
            SetTexture(image, _textureCache[fileName]);
            SetColor(image, Color.white);
             _waitingImageComponents.Remove(image);
        }

        observer.OnNext(Unit.Default);
        observer.OnCompleted();
    }
    /// <summary>
    /// Textureの指定
    /// </summary>
    /// <param name="filePath">「Textures/」配下のファイル名で指定</param>
    /// <param name="size">サイズの指定</param>
    /// <param name="image">UI.ImageだけではなくTexture2D用のImageに使える</param>
    /// <returns></returns>

    public IObservable<Unit> TextureAsObservable<TImage>(string filePath, ImageSize size, TImage image)  where TImage : Component
    {
        return Observable.FromCoroutine<Unit>(observer => CoSetTexture(observer, filePath, size, image));
    }

    /// <summary>
    /// AssetBundleからのテクスチャ読込みを行います
    /// </summary>
    /// <typeparam name="TImage"></typeparam>
    /// <param name="filePath"></param>
    /// <param name="size"></param>
    /// <param name="banner"></param>
    /// <returns></returns>

    public IObservable<Unit> SetTextureAsObservable<TImage>(string filePath, ImageSize size = ImageSize.UnSpecified, TImage banner = null)  where TImage : Component
    {
        return Observable.FromCoroutine<Unit>(observer => AssetBundleManager.Instance.Load(observer, filePath, size,banner));
    }

    /// <summary>
    /// AssetBundleからのテクスチャ読込みを行います
    /// </summary>
    /// <typeparam name="TImage"></typeparam>
    /// <param name="image"></param>
    /// <param name="itemType"></param>
    /// <param name="itemId"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    
    public IObservable<Unit> SetTextureAsObservable<TImage>(TImage image, int itemType, int itemId = 0, ImageSize size = ImageSize.UnSpecified) where TImage : Component
    {
        string filePath = string.Empty;
        if (itemType == 1)
        {
            filePath = string.Format("Icon/{0}_{1}.png", itemType, itemId);
        }
        else
        {
            filePath = string.Format("Icon/{0}.png", itemType);
        }

        return Observable.FromCoroutine<Unit>(observer => AssetBundleManager.Instance.Load(observer, filePath, size, image));
    }
}
