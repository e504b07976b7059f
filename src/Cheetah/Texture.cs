/*
 * Texture resource holding pixel dimensions and an identifier; its Dispose does nothing but is
 * virtual, so subclasses such as DynamicTexture can override it.
 */
using System;

namespace Cheetah
{
	public class Texture : IResource, IDisposable
	{
		public int width, height;
		public TextureId Id;

		public Texture (){}
		public Texture(TextureId id){Id = id;}

        #region IDisposable Members

        public virtual void Dispose()
		{
		}

		#endregion
	}
	public class DynamicTexture : Texture
	{
        public DynamicTexture()
        {
        }
    }
}
