/*
 * Builds a 256-entry mesh font from a node holding one mesh file per character code; codes with no
 * matching file stay null, and size and width are fixed at 48 and 32.
 */
using System;

namespace Cheetah.Graphics {
	
	public class MeshFontLoader: IResourceLoader
	{
		public IResource Load (FileSystemNode n)
		{
			Mesh[] meshes = new Mesh[256];
			
			for(int i=0;i<meshes.Length;i++){
				string key=i.ToString()+".mesh";
				// Names are tried in order: decimal code ("65.mesh"), the character itself
				// ("A.mesh"), its lowercase ("a.mesh"), then underscore plus lowercase
				// ("_a.mesh").
				string key2=((char)i).ToString()+".mesh";
				string key3=(((char)i).ToString()).ToLower()+".mesh";
				string key4="_"+((char)i).ToString().ToLower()+".mesh";
				Mesh m = null;
				if(n.ContainsKey(key)){
					m = Root.Instance.ResourceManager.LoadMesh((FileSystemNode)n[key]);
				}
				else if(n.ContainsKey(key2)){
					m = Root.Instance.ResourceManager.LoadMesh((FileSystemNode)n[key2]);
				}
				else if(n.ContainsKey(key3)){
					m = Root.Instance.ResourceManager.LoadMesh((FileSystemNode)n[key3]);
				}
				else if(n.ContainsKey(key4)){
					m = Root.Instance.ResourceManager.LoadMesh((FileSystemNode)n[key4]);
				}
				meshes[i]=m;
			}
			
			return new MeshFont(meshes){
				size=48,
				Width=32
			};
		}
		
		public Type LoadType
		{
			get {
				return typeof(MeshFont);
			}
		}
		
		public bool CanLoad(FileSystemNode n)
		{
			// Only nodes without file info are accepted; Load then looks up their child entries by
			// key.
			return n.info == null;
		}
	}
}
