/*
 * Fills one gacha banner row: UpdateItem picks the count-th gacha of the current display type,
 * loads its banner, sets a ticket badge and a new badge, and the button opens the gacha content
 * page with that cached model. seq1 pulses the new badge's scale and seq2 shakes the ticket badge.
 * OnDisable kills both, and their OnKill callbacks restore the scale and position, so a reused row
 * starts at rest.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

public class GachaTopPageBannerItem : MonoBehaviour, IScrollItem
{
	[SerializeField]
	private Image _banner;

	[SerializeField]
	private GameObject _new;

	[SerializeField]
	private GameObject _ticket;

	[SerializeField]
	private Button _submit;

	private UserGachaModel _gachaModelCache;

	[Header ("スピード")]
	[SerializeField]
	private float speed;
	[Header ("最大")]
	[SerializeField]
	private float max;
	[Header ("最小")]
	[SerializeField]
	private float min;
	[Header ("ループタイプ")]
	[SerializeField]
	private LoopType type;

	Sequence seq1;
	Sequence seq2;
	/// <summary>
	/// The ticket's resting local position. It is read at the start of each UpdateItem and restored
	/// when the shake is killed or completes.
	/// </summary>
	Vector3 positon;

	void Start ()
	{
		//元からアサインしたので大丈夫
		_submit.OnClickAsObservable ().Subscribe (_ => OnSubmit ()).AddTo (this.gameObject);
	}

	void OnDisable ()
	{
		if (seq1 != null && seq1.IsPlaying ())
		{
			seq1.Kill ();
		}
		if (seq2 != null && seq2.IsPlaying ())
		{
			seq2.Kill ();
		}
	}

	void OnSubmit ()
	{
		//元からアサインしたので大丈夫
		UIManager.Instance.ShowPage (Page.GachaContent, true, new GachaContentPageData
		{
			gachaModel = this._gachaModelCache
		});
	}

	public void UpdateItem (int count)
	{
		positon = _ticket.transform.localPosition;
		_ticket.SetActive (false);
		if (UserDataRepository.Instance.gachaTopPageDisplayType == GachaTopPage.DisplayType.Gacha)
		{
			// count indexes only the Type 1 gachas, so it must be below the length of that
			// filtered list.
			this._gachaModelCache = UserDataRepository.Instance.gachas.Where (x => x.Type == 1).ToArray () [count];
			var data = this._gachaModelCache.Details.Where (x => x.ItemType == 1).ToArray ();
			if (data != null)
			{
				// The ticket badge shows only if the user holds at least one of the gacha's
				// ItemType 1 detail items.
				if (data.Any (x => x.GetUserItemNum () >= 1))
				{
					_ticket.SetActive (true);
					if (seq2 != null && seq2.IsPlaying ())
					{
						seq2.Kill ();
					}
					Shake ();
				}
			}
		}
		else
		{
			this._gachaModelCache = UserDataRepository.Instance.gachas.Where (x => x.Type == 2).ToArray () [count];
		}

		_new.SetActive (this._gachaModelCache.IsNew ());
		if (this._gachaModelCache.IsNew ())
		{
			if (seq1 != null && seq1.IsPlaying ())
			{
				seq1.Kill ();
			}
			_new.transform.localScale = new Vector3 (min,min,1);

			seq1 = DOTween.Sequence()
				.Append(_new.transform.DOScale(max,speed))
				.SetLoops(-1,type)
				.OnKill(()=> { _new.transform.localScale = new Vector3(min, min, 1); });
		}
		AssetLoader.Instance.SetTextureAsObservable (this._gachaModelCache.BannerImgPath, ImageSize.UnSpecified, this._banner).Subscribe ();
	}

	void Shake()
	{
		// Six 0.1 s moves alternate x between 248 and 250. A 2 s delayed call then runs Shake
		// again, which replaces seq2, so the shake repeats about every 2.6 s.
		seq2 = DOTween.Sequence ()
			.Append(_ticket.transform.DOLocalMoveX(248, 0.1f).SetEase(Ease.Linear))
			.Append(_ticket.transform.DOLocalMoveX(250, 0.1f).SetEase(Ease.Linear))
			.Append(_ticket.transform.DOLocalMoveX(248, 0.1f).SetEase(Ease.Linear))
			.Append(_ticket.transform.DOLocalMoveX(250, 0.1f).SetEase(Ease.Linear))
			.Append(_ticket.transform.DOLocalMoveX(248, 0.1f).SetEase(Ease.Linear))
			.Append(_ticket.transform.DOLocalMoveX(250, 0.1f).SetEase(Ease.Linear))
			.Append(DOVirtual.DelayedCall(2f,()=>Shake()))
			.OnKill(()=> _ticket.transform.localPosition = positon)
			.OnComplete(()=>_ticket.transform.localPosition = positon);
	}
}
