/*
 * Decides once, at construction, whether soft particles are on: shader level 30 or higher enables
 * them, and matched GPUs whose parsed model number is below 543 disable them.
 */
using UnityEngine;

namespace BookPlayer
{
	public class QualityManager
	{
		public bool softParticlesEnabled { get; protected set; }

		public QualityManager()
		{
			softParticlesEnabled = SystemInfo.graphicsShaderLevel >= 30;

			// extra check for weak gpus
			if (SystemInfo.graphicsDeviceName.ToLower().IndexOf("powervr sgx") >= 0)
			{
				var name = SystemInfo.graphicsDeviceName.ToLower().Trim().Replace("powervr sgx", string.Empty).Trim();
				int device;
				if (int.TryParse(name, out device))
				{
					if (device < 543)
					{
						softParticlesEnabled = false;
					}
				}
			}
		}
	}
}
