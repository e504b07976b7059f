/*
 * Loads meshes from three formats chosen by file extension: a MESHTEXT list of material and
 * submesh references, Lightwave LWO parts, and Wavefront OBJ with its MTL material libraries. OBJ
 * faces are grouped into submeshes by group and material name, passed through a Mesher to share
 * vertices and build indices, then packed into an interleaved position, texture and normal buffer.
 * Vertex buffers are created only when a user interface exists; otherwise submeshes get counts and
 * indices but no vertex buffers. An OBJ "scale" line overwrites the Scale field on the loader
 * instance, so it also affects later loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using OpenTK;

namespace Cheetah.Graphics {
	public class MeshLoader: IResourceLoader
	{
		/// <summary>
		/// When true, OBJ v and vn lines are read as (x, z, y), swapping the Y and Z axes.
		/// </summary>
		public bool FlipYz=true;
		/// <summary>
		/// Multiplies OBJ positions and the OBJ bounding box; the LWO and MESHTEXT paths do not use
		/// it.
		/// </summary>
		public float Scale=1.0f;

		public IResource Load (FileSystemNode n)
		{
			if(n.info != null){
				// Any extension other than .obj or .lwo falls through to the text mesh format, so
				// CanLoad decides which files reach here.
				if(n.info.Extension.ToLower()==".obj")
					return LoadObj(n);
				else if(n.info.Extension.ToLower()==".lwo")
					return LoadLWO(n);
				else
					return LoadMesh(n);
			}
			return null;
		}
		
		protected Mesh LoadLWO(FileSystemNode n)
		{
			Lightwave.LWO lwo = new Lightwave.LWO(n.getStream());
			Mesh m = new Mesh();
			foreach(Lightwave.LWO.Part p in lwo.GetParts()){
				SubMesh sm = new SubMesh();
				m.SubMeshes.Add(sm);
				sm.Material=Material.CreateSimpleMaterial(null);
				sm.Material.NoLighting=true;
				sm.Material.Shader=Root.Instance.ResourceManager.LoadShader("emissivemap.shader");
				
				sm.Indices = new IndexBuffer();
				sm.Indices.buffer = p.Triangles.ToArray();
				
				string texfilename=lwo.Surfaces[p.Surface].DiffuseTexture;
				// Only the last path segment of the texture name is kept, so textures are looked
				// up by file name alone; the same texture serves as diffuse and emissive map.
				string[] l = texfilename.Split(new char[]{'/'});
				texfilename = l[l.Length-1];
				sm.Material.diffusemap = Root.Instance.ResourceManager.LoadTexture(texfilename);
				sm.Material.EmissiveMap = Root.Instance.ResourceManager.LoadTexture(texfilename);
				
				VertexP3T2[] verts = new VertexP3T2[p.Points.Length/3];
				for(int i=0;i<verts.Length;i++){
					verts[i].position = new Vector3(p.Points[i*3],p.Points[i*3+1],p.Points[i*3+2]);
					// V is flipped to 1 - v, for example 0.25 becomes 0.75.
					Vector2 tex=new Vector2(p.TextureUV[i*2],1-p.TextureUV[i*2+1]);
					verts[i].texture0=tex;
				}
				
				sm.VertexCount = verts.Length;
				// Without a renderer no vertex buffer is made, as in LoadObj.
				if(Root.Instance.UserInterface != null){
					// Each VertexP3T2 holds 3 position and 2 texture floats, 5 × 4 = 20 bytes.
					sm.Vertices=Root.Instance.UserInterface.Renderer.CreateStaticVertexBuffer(verts, verts.Length*5*4);
					sm.Vertices.Format = VertexFormat.VF_P3T2;
				}
			}
			// The box is fixed at ±50 on each axis rather than computed from the points.
			m.BBox = new BoundingBox(new Vector3(-50,-50,-50),new Vector3(50,50,50));
			return m;
		}
		
		protected Mesh LoadMesh(FileSystemNode n)
		{
			Mesh m = new Mesh();
			
			Stream s = n.getStream();
			
			StreamReader sr=new StreamReader(s);
			
			string l;
			
			string magic = sr.ReadLine().Trim();
			if(magic!="MESHTEXT")
				return null;
			
			Material mat=null;
			
			while((l=sr.ReadLine())!=null){
				l=l.Trim();
				if(l.Length==0 || l.StartsWith("#"))
					continue;
				
				if(l.StartsWith("material:")){
					string name = l.Split(new char[]{':'})[1].Trim();
					// The current material applies to every later submesh line until the next
					// material line; submeshes listed before any material line get null.
					mat=(Material)Root.Instance.ResourceManager.Load(Root.Instance.FileSystem.Get(n.parent,name), typeof(Material));
				}
				else if(l.StartsWith("submesh:")){
					string name = l.Split(new char[]{':'})[1].Trim();
					// A .bin variant of the submesh is preferred when the file system finds one; a
					// failed lookup is swallowed and the plain name is used.
					try{
						Root.Instance.FileSystem.Get(n.parent, name+".bin");
						name+=".bin";
					}
					catch(Exception){
					}
					SubMesh sm = (SubMesh)Root.Instance.ResourceManager.Load(Root.Instance.FileSystem.Get(n.parent,name), typeof(SubMesh));
					sm.Material=mat;
					// The mesh box grows by each submesh box; Combine skips invalid boxes.
					m.BBox.Combine(sm.BBox);
					m.SubMeshes.Add(sm);
				}
			}
			
			return m;
		}

		public Type LoadType
		{
			get {
				return typeof(Mesh);
			}
		}
		
		protected Mesh CreateMesh(ObjFace[] faces)
		{
			return null;
		}
		
		protected void LoadMtl(FileSystemNode n, Hashtable list)
		{
			StreamReader sr=new StreamReader(n.getStream());
			string l;
			
			string actualmat="";
			Material mat=null;
			while((l=sr.ReadLine())!=null){
				l=l.Trim();
				// Repeatedly collapses double spaces so splitting on single spaces yields no empty
				// fields: "Kd  1   0 0" becomes "Kd 1 0 0".
				while(true){
					string tmp=l.Replace("  "," ");
					if(tmp==l)
						break;
					l=tmp;
				}
				if(l.Length==0 || l[0]=='#')
					continue;
				string[] args=l.Split(new char[]{' ','\t'});
				switch(args[0]){
				case "newmtl":
					// newmtl starts a material stored under its name; later lines modify it until
					// the next newmtl, and a repeated name replaces the earlier entry.
					actualmat=args[1];
					list[actualmat]=(mat=new Material());
					break;
				case "map_Kd":
					mat.diffusemap=Root.Instance.ResourceManager.LoadTexture(args[1]);
					break;
				case "map_Env":
					 mat.EnvironmentMap=Root.Instance.ResourceManager.LoadTexture(args[1]);
					break;
				case "Ka":
					// Colors take three components, or four with alpha; any other count throws.
					if(args.Length==4)
						mat.ambient=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]));
					else if(args.Length==5)
						mat.ambient=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]),float.Parse(args[4]));
					else
						throw new Exception("cant parse color.");
					break;
				case "Ks":
					if(args.Length==4)
						mat.specular=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]));
					else if(args.Length==5)
						mat.specular=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]),float.Parse(args[4]));
					else
						throw new Exception("cant parse color.");
					break;
				case "Kd":
					if(args.Length==4)
						mat.diffuse=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]));
					else if(args.Length==5)
						mat.diffuse=new Color4f(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3]),float.Parse(args[4]));
					else
						throw new Exception("cant parse color.");
					break;
				case "illum":
					int ill = Int32.Parse(args[1]);
					// Only illum 0 turns lighting off; any other value keeps it on.
					mat.NoLighting = ill==0;
					break;
				case "twosided":
					mat.twosided=true;
					break;
				}
				
			}
		}
		
		public Mesh LoadObj(FileSystemNode n)
		{
			StreamReader sr=new StreamReader(n.getStream());
			string l;
			
			ArrayList verts=new ArrayList();
			ArrayList normals=new ArrayList();
			ArrayList texcoords=new ArrayList();
			
			Hashtable submeshes=new Hashtable();
			Hashtable mats=new Hashtable();
			
			string actualmaterial="";
			string actualgroup="";
			int actualsmoothinggroup=-1;
			
			while((l=sr.ReadLine())!=null){
				l=l.Trim();
				// A trailing backslash joins the next line onto this one, repeated for several
				// continued lines.
				while(l.EndsWith("\\")){
					l=l.TrimEnd(new char[]{'\\'});
					l+=sr.ReadLine();
					l=l.Trim();
				}
				while(true){
					string tmp=l.Replace("  "," ");
					if(tmp==l)
						break;
					l=tmp;
				}
				if(l.Length==0 || l[0]=='#')
					continue;
				string[] args = l.Split(new char[]{' ', '\t'});
				switch(args[0]){
				case "v":
					if(FlipYz)
						verts.Add(new Vector3(float.Parse(args[1]),float.Parse(args[3]),float.Parse(args[2])));
					else
						verts.Add(new Vector3(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3])));
					break;
				case "vn":
					if(FlipYz)
						normals.Add(new Vector3(float.Parse(args[1]),float.Parse(args[3]),float.Parse(args[2])));
					else
						normals.Add(new Vector3(float.Parse(args[1]),float.Parse(args[2]),float.Parse(args[3])));
					break;
				case "vt":
					texcoords.Add(new Vector2(float.Parse(args[1]),float.Parse(args[2])));
					break;
				case "scale":
					Scale = float.Parse(args[1]);
					break;
				case "f":
					// Only the first three corners are read, so a face with more vertices yields
					// just its first triangle.
					string[] a1 = args[1].Split(new char[]{'/'});
					string[] a2 = args[2].Split(new char[]{'/'});
					string[] a3 = args[3].Split(new char[]{'/'});
					
					//for now we check that all corners follow the same syntax
					if((a1.Length!=a2.Length) || (a2.Length!=a3.Length))
						throw new Exception();
					//and that the syntax does not change over the entire face.
					ObjFace objfc=new ObjFace();
					bool hasT,hasN;
					//v/t/n ?
					if(a1.Length>1){
						// v/t/n splits into three parts; v//n also gives three with an empty
						// middle, which means normals without texture coordinates.
						if (a1.Length==3){
							hasT=(a1[1].Length>0);
							hasN=true;
						}
						//v/t
						else if (a1.Length==2){
							hasN=false;
							hasT=true;
						}
						else
							throw new Exception();
					}
					//v
					else{
						hasT=false;
						hasN=false;
					}
					//create a new surface..
					string mat = actualgroup+" "+actualmaterial;
					ArrayList al=(ArrayList)submeshes[mat];
					if(al==null)
						submeshes[mat]=al=new ArrayList();
					
					// OBJ indices are 1-based, hence the -1; texture V is negated when stored, and
					// missing texture or normal data becomes zeros.
					Vector3 tv = (Vector3)verts[int.Parse(a1[0])-1];
					Vector2 tt = hasT?(Vector2)texcoords[int.Parse(a1[1])-1] : new Vector2(0,0);
					Vector3 tn = hasN?(Vector3)normals[int.Parse(a1[2])-1] : new Vector3(0,0,0);
					objfc.Vertex1 = new ObjVertex(tv.X,tv.Y,tv.Z,tt.X,-tt.Y,tn.X,tn.Y,tn.Z);
					
					tv = (Vector3)verts[int.Parse(a2[0])-1];
					tt = hasT?(Vector2)texcoords[int.Parse(a2[1])-1] : new Vector2(0,0);
					tn = hasN?(Vector3)normals[int.Parse(a2[2])-1] : new Vector3(0,0,0);
					objfc.Vertex2 = new ObjVertex(tv.X,tv.Y,tv.Z,tt.X,-tt.Y,tn.X,tn.Y,tn.Z);
					
					tv = (Vector3)verts[int.Parse(a3[0])-1];
					tt = hasT?(Vector2)texcoords[int.Parse(a3[1])-1] : new Vector2(0,0);
					tn = hasN?(Vector3)normals[int.Parse(a3[2])-1] : new Vector3(0,0,0);
					objfc.Vertex3 = new ObjVertex(tv.X,tv.Y,tv.Z,tt.X,-tt.Y,tn.X,tn.Y,tn.Z);
					objfc.SmoothingGroup=actualsmoothinggroup;
					al.Add(objfc);
					
					break;
				case "mtllib":
					string matname=args[1];
					if(matname.StartsWith("./"))
						matname=matname.Remove(0, 2);
					
					// The library is resolved relative to the OBJ's parent node with a leading
					// "./" removed, and its materials join mats for the submesh lookup after
					// parsing.
					LoadMtl(((FileSystemNode)n.parent[matname]), mats);
				
					break;
				case "usemtl":
					actualmaterial = args[1];
					break;
				case "s":
					try{
						// A non-numeric value such as "off" sets the group to -1.
						actualsmoothinggroup = Int32.Parse(args[1]);
					} catch(Exception){
						actualsmoothinggroup=-1;
					}
					break;
				case "o":
					string actualobject = args[1];
					break;
				case "g":
					if(args.Length>1)
						actualgroup = args[1];
					else
						actualgroup="";
					break;
				default:
					// Any token not handled above aborts the whole load.
					throw new Exception("unknown token: "+args[0]);
				}
			}
			Mesh m=new Mesh();
			
			foreach(DictionaryEntry de in submeshes){
				string mats2=(string)de.Key;
				SubMesh sm = new SubMesh();
				ArrayList objFaces = (ArrayList)submeshes[mats2];
				// Key " " (no group, no material) and keys ending in a space (group only) leave
				// the material unset; a leading space means material only, otherwise the text
				// after the first space names the material, so "hull steel" gives "steel". A named
				// material missing from the libraries throws.
				if(mats2 != " "){
					if(mats2[0]==' '){
						sm.Material=(Material)mats[mats2.Substring(1)];
						if(sm.Material == null)
							throw new Exception();
					}
					else if(mats2[mats2.Length-1]!=' '){
						string[] tmps=mats2.Split(new char[]{' '});
						sm.Material=(Material)mats[tmps[1]];
						if(sm.Material == null)
							throw new Exception();
					}
				}
				// Interleaved layout of 3 position, 2 texture and 3 normal floats per vertex,
				// matching the write order below.
				VertexFormat vf=new VertexFormat(new VertexFormat.Element[]{new VertexFormat.Element(VertexFormat.ElementName.Position, 3), new VertexFormat.Element(VertexFormat.ElementName.Texture0, 2), new VertexFormat.Element(VertexFormat.ElementName.Normal, 3)});
				Mesher mesher = new Mesher();
				foreach(ObjFace objfc in objFaces)
					mesher.FillFace(objfc);
				// Consolidate runs after all faces are filled; the vertex and index lists read
				// below come from the mesher.
				mesher.Consolidate();
				
				int numVerts=mesher.Vertices.Count;
				byte[] data=new byte[numVerts*vf.Size];
				
				BinaryWriter vbw=new BinaryWriter(new MemoryStream(data));
				
				for(int i=0;i<numVerts;i++){
					ObjVertex ov = (ObjVertex)mesher.Vertices[i];
					// Positions are scaled on write and into the bounding box; texture and normal
					// values are written unscaled.
					vbw.Write(ov.Position.X*Scale);
					vbw.Write(ov.Position.Y*Scale);
					vbw.Write(ov.Position.Z*Scale);
					
					vbw.Write(ov.Texture0.X);
					vbw.Write(ov.Texture0.Y);
					
					vbw.Write(ov.Normal.X);
					vbw.Write(ov.Normal.Y);
					vbw.Write(ov.Normal.Z);
					m.BBox.Add(ov.Position*Scale);
				}
				if(Root.Instance.UserInterface != null){
					sm.Vertices = Root.Instance.UserInterface.Renderer.CreateStaticVertexBuffer(data, data.Length);
					sm.Vertices.Format = vf;
					
					if(mesher.Normals!=null){
						// Each normal entry is taken as three 4-byte floats, so the byte size is
						// count × 12.
						sm.Normals = Root.Instance.UserInterface.Renderer.CreateStaticVertexBuffer(mesher.Normals,mesher.Normals.Length*4*3);
						sm.Normals.Format = new VertexFormat(new VertexFormat.Element[]{new VertexFormat.Element(VertexFormat.ElementName.Position, 3)});
					}
				}
				
				sm.VertexCount = numVerts;
				sm.Indices=new IndexBuffer();
				sm.Indices.buffer = new int[mesher.Index.Count];
				// Each triangle's indices are written in reverse order (third, second, first),
				// reversing its winding.
				for(int i=0;i<mesher.Index.Count/3;i++){
					sm.Indices.buffer[i*3] = (int)mesher.Index[i*3+2];
					sm.Indices.buffer[i*3+1] = (int)mesher.Index[i*3+1];
					sm.Indices.buffer[i*3+2] = (int)mesher.Index[i*3];
				}
				m.SubMeshes.Add(sm);
			}
			return m;
		}
		
		public bool CanLoad (FileSystemNode n)
		{
			return n.info!=null && 
				(n.info.Extension.ToLower()==".mesh" || 
				 n.info.Extension.ToLower()==".obj" ||
				 n.info.Extension.ToLower()==".lwo");
		}
	}
}
