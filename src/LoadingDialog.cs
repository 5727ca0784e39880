/*
 * Displays a progress value from 0 to 1 on a slider and as a percentage, fed through a lazily
 * created IProgress<float>.
 */
using System;
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LoadingDialog : DialogPresenter
{
	[SerializeField]
	private Slider _slider;

	[SerializeField]
	private Text _progress;

	private IProgress<float> _progressCache;

  	public IProgress<float> Progress
	{
		get
		{
			// Created once, on first read; Progress<T> runs Report through the
			// SynchronizationContext that was current at that moment.
			return _progressCache ?? (_progressCache = new Progress<float>((value) =>
			{
				Report(value);
			}));
		}
	}

	private void Start()
	{

	}
	private void Report(float value)
	{
		_slider.value = value;
		// A value of 0.25 moves the slider a quarter of the way and prints "25%".
		_progress.text = string.Format("{0}%", value*100);
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();

		_slider.value = 0f;
		_slider.maxValue = 1f;
		_progress.text = string.Format("{0}%", 0);
	}
}
