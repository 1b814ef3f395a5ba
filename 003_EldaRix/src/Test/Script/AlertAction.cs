using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Plays an alert wave file, if one is given and exists.
	/// </summary>
	[XmlType("alert")]
	public class AlertAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("wav")]
		public string varWavePath { get; set; }

		public string WavePath
		{
			get { return GetString(varWavePath); }
		}

		[XmlAttribute("wavsync")]
		public string varWaveSync { get; set; }

		public bool WaveSync
		{
			get { return GetBool(varWaveSync); }
		}
		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			//
			// PLAY THE WAVE FILE.
			//

			if (!string.IsNullOrEmpty(WavePath))
			{
				// The path is resolved against the data file source folder, so a relative name
				// finds files beside the script data.
				string wavePath = Context.Folders.GetPath(TestFileType.DataFileSource, WavePath);

				if (System.IO.File.Exists(wavePath))
				{
					// Any playback failure is swallowed so a bad sound file never stops the test.
					try
					{
						System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(wavePath);

						soundPlayer.Load();

						//
						// NOT using asynchronous played method as you need to dispose of it when the player is
						// no longer playing.
						// 

						if (WaveSync)
						{
							// PlaySync blocks the script until the sound ends; Play returns at
							// once.
							soundPlayer.PlaySync();
						}
						else
						{
							soundPlayer.Play();
						}
					}

					catch { }
				}
			}
		}

		#endregion
	}
}
