/*
 * Reads a FONTTEXT file of "key: value" lines giving size, width and texture name, and builds a
 * Font around the texture loaded through the resource manager; blank and # lines are skipped, and
 * a different first line yields null.
 */
using System;
using System.IO;
using OpenTK;

namespace Cheetah.Graphics {
	public class FontLoader: IResourceLoader
	{
		public IResource Load (FileSystemNode n)
		{
			Stream s = n.getStream();
			StreamReader sr=new StreamReader(s);
			
			string l;
			
			string magic = sr.ReadLine().Trim();
			if(magic!="FONTTEXT")
				return null;
			
			string textureName = null;
			// Width and size stay -1 when their lines are absent.
			float width = -1;
			float size = -1;
			
			while((l=sr.ReadLine())!=null){
				l=l.Trim();
				if(l.Length==0 || l.StartsWith("#"))
					continue;
				
				if(l.StartsWith("size:")){
					// Splitting on ':' keeps only the text up to the next colon as the value.
					size = float.Parse(l.Split(new char[]{':'})[1].Trim());
				}
				else if(l.StartsWith("width:")){
					width = float.Parse(l.Split(new char[]{':'})[1].Trim());
				}
				else if(l.StartsWith("texture:")){
					textureName = l.Split(new char[]{':'})[1].Trim();
				}
			}
			
			return new Font(Root.Instance.ResourceManager.LoadTexture(textureName)){
				size=size,
				Width=width
			};
		}
		
		public Type LoadType
		{
			get {
				return typeof(Font);
			}
		}
		
		public bool CanLoad(FileSystemNode n)
		{
			return n.info!=null && n.info.Extension.ToLower()==".font";
		}
	}
}
