using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	internal class WindowEx : Frame
	{
		internal readonly string Caption;
		protected int _NextChildAt;
		protected int _RestoreHeight;

		protected bool IsMinimized { get; private set; }

		readonly System.Action<AControl> _OnMinimizeRestore;

		internal override bool WillExpandToFitContents => false;
		internal override bool HandlesMouseInput => true;

		private void BtnMinimize_OnClick(AControl c)
		{
			IsMinimized = !IsMinimized;
			if (IsMinimized)
			{
				_RestoreHeight = Height;
				Height = 14;
			}
			else
				Height = _RestoreHeight;
			OnMinimizeRestore(IsMinimized);
			_OnMinimizeRestore?.Invoke(this);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			base.Draw(batch, position, totalSeconds);
		}

		protected virtual void OnMinimizeRestore(bool isMinimized)
		{
		}
	}
}
