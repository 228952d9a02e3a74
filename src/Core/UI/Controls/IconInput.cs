/*
 * An icon that works as a button: it takes the mouse, a left click runs the handler given to the
 * constructor, and it shows other textures for the pointer's state: the pressed texture while the
 * left button is held on it, the hover texture while the mouse is over it, the disabled texture
 * while it is disabled. Pressed without a pressed texture shows the hover one; any other state
 * without its own texture shows the normal one.
 */
using BELRIRA.Assets;
using BELRIRA.Core.Input;

namespace BELRIRA.Core.UI.Controls
{
	internal class IconInput : Icon
	{
		private IBelriraTexture _TextureOver;
		private IBelriraTexture _TextureDown;
		private IBelriraTexture _TextureDisabled;

		internal override bool HandlesMouseInput => true;

		internal IconInput(IBelriraTexture texture = null, ControlEventHandler onClick = null)
			: base(texture)
		{
			SubscribeToMouseClickLMB(onClick);
		}

		internal IconInput(int width, int height, IBelriraTexture texture, IBelriraTexture textureOver = null, IBelriraTexture textureDown = null, ControlEventHandler onClick = null)
			: base(width, height, texture)
		{
			SetTextures(textureOver, textureDown);
			SubscribeToMouseClickLMB(onClick);
		}

		/// <summary>
		/// Returns this, so the call can end a constructor expression.
		/// </summary>
		internal IconInput SetTextures(IBelriraTexture textureOver, IBelriraTexture textureDown = null, IBelriraTexture textureDisabled = null)
		{
			_TextureOver = textureOver;
			_TextureDown = textureDown;
			_TextureDisabled = textureDisabled;
			return this;
		}

		protected override IBelriraTexture CurrentTexture
		{
			get
			{
				if (!IsEnabled)
					return _TextureDisabled ?? Texture;
				if (IsMouseDown(MouseButton.Left))
					return _TextureDown ?? _TextureOver ?? Texture;
				if (IsMouseOver)
					return _TextureOver ?? Texture;
				return Texture;
			}
		}
	}
}
