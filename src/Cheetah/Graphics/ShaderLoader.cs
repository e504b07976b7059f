/*
 * Builds shaders from SHADERTEXT files that either name vertex, fragment and geometry shader
 * source files or embed their source inline, then hands the sources to the renderer. Without a
 * user interface a DummyShader is returned and the file is not read. Geometry input and output
 * primitive types come from header lines and are required whenever geometry shader source is
 * present.
 */
using System;
using System.IO;
using OpenTK;

namespace Cheetah.Graphics {
	
	public class ShaderLoader: IResourceLoader
	{
		public IResource Load (FileSystemNode n)
		{
			return LoadShader(n);
		}
		public Type LoadType
		{
			get {
				return typeof(Shader);
			}
		}
		
		public bool CanLoad (FileSystemNode n)
		{
			return n.info!=null && n.info.Extension.ToLower()==".shader";
		}

		private PrimitiveType ParsePrimitiveType(string text)
		{
			switch(text){
			case "lines":
				return PrimitiveType.LINES;
			case "points":
				return PrimitiveType.POINTS;
			case "triangles":
				return PrimitiveType.TRIANGLES;
			case "linestrip":
				return PrimitiveType.LINESTRIP;
			case "trianglestrip":
				return PrimitiveType.TRIANGLESTRIP;
			}
			// Names not listed above throw rather than fall back to a default.
			throw new Exception("dont know primitive type: "+text);
		}
		
		public Shader LoadShader(FileSystemNode n)
		{
			if(Root.Instance.UserInterface==null){
				return new DummyShader();
			}
			Stream s = n.getStream();
			StreamReader sr=new StreamReader(s);
			
			string l;
			
			string magic = sr.ReadLine().Trim();
			if(magic!="SHADERTEXT")
				return null;
			
			string vsname = null;
			string fsname = null;
			string gsname = null;
			bool isVS=false;
			bool isFS=false;
			bool isGS=false;
			string embedvs=String.Empty;
			string embedfs=String.Empty;
			string embedgs=String.Empty;
			PrimitiveType? geomInput=null;
			PrimitiveType? geomOutput=null;
			
			while((l=sr.ReadLine())!=null){
				// Header handling (trimming, skipping blank and # lines, primitive types) happens
				// only before the first embedded section; inside a section lines keep their
				// indentation and # lines are kept as source.
				if(!isVS && !isFS && !isGS){
					l=l.Trim();
					if(l.Length==0 || l.StartsWith("#"))
						continue;
					if(l.StartsWith("geometry input:")){
						// Splitting on ':' keeps only the text up to the next colon as the value.
						string[] args = l.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
						geomInput=ParsePrimitiveType(args[1].Trim());
					}
					else if(l.StartsWith("geometry output:")){
						string[] args = l.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
						geomOutput=ParsePrimitiveType(args[1].Trim());
					}
				}
				if(l.StartsWith("vertexshader:")){
					string[] args = l.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
					// A name after the colon refers to a file beside this one; an empty value
					// starts an embedded section that collects the following lines until another
					// section header.
					if(args.Length>1 && args[1].Trim()!=String.Empty){
						vsname=args[1].Trim();
					}
					else{
						isVS=true; isFS=false; isGS=false;
					}
				}
				else if(l.StartsWith("fragmentshader:")){
					string[] args = l.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
					if(args.Length>1 && args[1].Trim()!=String.Empty){
						fsname=args[1].Trim();
					}
					else{
						isVS=false; isFS=true; isGS=false;
					}
				}
				else if(l.StartsWith("geometryshader:")){
					string[] args = l.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
					if(args.Length>1 && args[1].Trim()!=String.Empty){
						gsname=args[1].Trim();
					}
					else{
						isVS=false; isFS=false; isGS=true;
					}
				}
				else if(isVS){
					// Embedded lines are rejoined with CRLF endings.
					embedvs+=l+"\r\n";
				}
				else if(isFS){
					embedfs+=l+"\r\n";
				}
				else if(isGS){
					embedgs+=l+"\r\n";
				}
			}
			
			// A named file takes precedence over embedded text for the same stage; a stage with
			// neither stays null.
			if(vsname!=null){
				vsname=new StreamReader(((FileSystemNode)n.parent[vsname]).getStream()).ReadToEnd();
			}
			else if(embedvs!=""){
				vsname=embedvs;
			}
			
			if(fsname!=null){
				fsname=new StreamReader(((FileSystemNode)n.parent[fsname]).getStream()).ReadToEnd();
			}
			else if(embedfs!=""){
				fsname=embedfs;
			}
			
			if(gsname!=null){
				gsname=new StreamReader(((FileSystemNode)n.parent[gsname]).getStream()).ReadToEnd();
			}
			else if(embedgs!=""){
				gsname=embedgs;
			}
			
			if(gsname!=null){
				// Both types must be given, since the geometry stage cannot be created without
				// them.
				if(geomInput==null || geomOutput==null){
					throw new Exception("geometry shader primitive type missing.");
				}
			}
			
			// With no geometry shader the primitive types may be unset, and GetValueOrDefault then
			// passes the enum's default value.
			return Root.Instance.UserInterface.Renderer.CreateShader(vsname,fsname,gsname,geomInput.GetValueOrDefault(),geomOutput.GetValueOrDefault());
		}
	}
}
