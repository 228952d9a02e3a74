/*
 * Base frames for dev-kit sub-views: fixed-size, black-edged panels that do not grow to fit their
 * contents. The generic form also keeps a typed reference to the owning submode.
 */
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Legacy.Client.Modes.DevKit;

namespace BELRIRA.Legacy.Client.UI.DevKit
{
	internal abstract class ASubViewDevKit : Frame
	{
		internal ASubViewDevKit(Point wh)
			: base(wh, Colors.EdgeBlack, Colors.Blackish)
		{
		}
		
		/// <summary>
		/// Sealed so every sub-view runs its OnInitialize hook before Frame initialisation.
		/// </summary>
		internal sealed override void Initialize()
		{
			this.OnInitialize();
			base.Initialize();
		}

		internal override bool WillExpandToFitContents => false;

		protected abstract void OnInitialize();
	}

	internal abstract class ASubViewDevKit<T> : ASubViewDevKit
		where T : ASubmodeDevKit
	{
		protected readonly T Mode;

		internal ASubViewDevKit(T mode, Point wh)
			: base(wh)
		{
			this.Mode = mode;
		}
	}
}
