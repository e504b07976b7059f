/*
 * Holds shared shaders behind a lazily created single instance; the test shader is loaded from a
 * fixed path on first access and reused afterward.
 */
namespace Cheetah.Graphics {
	public class ShaderLib
	{
		Shader test=null;
		public Shader Test
		{
			get {
				if(test==null){
					test = (Shader)Root.Instance.ResourceManager.Load("shaders/glsl/test.shader", typeof(Shader));
				}
				return test;
			}
		}
		
		
		static ShaderLib instance = null;
		public static ShaderLib Instance
		{
			get {
				if(instance==null){
					instance = new ShaderLib();
				}
				return instance;
			}
		}
	}
}
