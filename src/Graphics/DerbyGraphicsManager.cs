/*
 * Persists the frame-rate cap through PlayerPrefs. It loads the value at manager startup, using
 * the current MaxFps as the default, and writes it back on destroy. It also stops the screen from
 * sleeping.
 */
using AlvoLor.Core;
using AlvoLor.Graphics;
using UnityEngine;

namespace Derby.Graphics
{
	public class DerbyGraphicsManager : GraphicsManager
	{
		private const string PpKeyLimitFps = "MaxFps";


		protected override void AwakeManager()
		{
			base.AwakeManager();
			LoadSettings();
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}


		protected override void OnDestroy()
		{
			base.OnDestroy();
			PlayerPrefs.SetInt(PpKeyLimitFps, MaxFps);
		}


		protected virtual void LoadSettings()
		{
			MaxFps = PlayerPrefs.GetInt(PpKeyLimitFps, MaxFps);
		}

	}
}
