/*
 * Walks a binary .pof model file chunk by chunk: after a four-character id and a version, each
 * chunk has a four-character tag and a length, and only OBJ2 chunks are read further, down into
 * their BSP blocks and vertex lists. Chunk and block boundaries are reached by seeking from a
 * recorded start plus a stored length, not by relying on how far a parser read.
 */
using System;
using System.IO;
using OpenTK;

namespace Cheetah.Graphics {
	public class Freespace2MeshLoader: IResourceLoader
	{
		public IResource Load (FileSystemNode n)
		{
			Stream s = n.getStream();
			
			BinaryReader r = new BinaryReader(s);
			
			string magic = new string(r.ReadChars(4));
			if(magic!="PSPO")
				throw new Exception("wrong id.");
			
			r.ReadInt32(); //version
			
			while(true){
				string nextchunk = new string(r.ReadChars(4));
				// ReadChars returns nothing at end of stream, which ends the chunk loop.
				if(nextchunk.Length==0)
					break;
				int nextlen = r.ReadInt32();
				
				// Chunk lengths exclude the 8-byte tag and length header, so the next chunk starts
				// at this position plus the length.
				long nextp = s.Position;
				
				switch(nextchunk){
					case "OHDR":
					case "TXTR":
					case "SPCL":
					case "SHLD":
					case " EYE":
					case "GPNT":
					case "MPNT":
					case "TGUN":
					case "TMIS":
					case "FUEL":
						break;
					case "OBJ2":
						ReadOBJ2(r);
						break;
				}
				
				//go to the next chunk ...
				s.Seek(nextp+nextlen, SeekOrigin.Begin);
			}
			return null;
		}
		
		protected string ReadString(BinaryReader r)
		{
			int len = r.ReadInt32();
			// The length counts a final character that is dropped: a length of 5 reads five
			// characters and keeps the first four.
			return new string(r.ReadChars(len),0,len-1);
		}
		
		protected void ReadVertices(BinaryReader r)
		{
			long start = r.BaseStream.Position;
			int nverts = r.ReadInt32();
			r.ReadInt32(); //nnorms
			int bytesize = r.ReadInt32();
			int[] nnormals = new int[nverts];
			for(int i=0;i<nverts;i++){
				nnormals[i] = r.ReadByte();
			}
			// Offsets count from the block's 8-byte type and size header, which was already
			// consumed, hence the -8; this skips the per-vertex normal counts and any padding to
			// reach the vertex data.
			r.BaseStream.Seek(start+bytesize-8, SeekOrigin.Begin);
			for(int i=0;i<nverts;i++){
				ReadVector(r); //point
				for(int j=0;j<nnormals[i]; j++){
					ReadVector(r); //normal
				}
			}
		}
		
		protected void ReadBspData(BinaryReader r)
		{
			while(true){
				int type = r.ReadInt32();
				int size = r.ReadInt32();
				long start = r.BaseStream.Position;
				
				switch(type){
				case 0:
					return; //BSP_EOF
				case 1:
					ReadVertices(r);
					break;
				case 2:
					break;
				case 3:
					break;
				}
				// Block sizes include their 8-byte header: with size 40 the next block starts 32
				// bytes after this position. Type 0 returns before this seek.
				r.BaseStream.Seek(start+size-8, SeekOrigin.Begin);
			}
		}
		
		protected Vector3 ReadVector(BinaryReader r)
		{return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());}
		
		protected void ReadOBJ2(BinaryReader r)
		{
			r.ReadInt32(); //modelNumber
			r.ReadSingle(); //radius
			r.ReadInt32(); //numShields
			this.ReadVector(r); //minBound
			this.ReadVector(r); //maxBound
			this.ReadVector(r); //eyeVector
			this.ReadVector(r); //moveVector
			this.ReadString(r); //texFile
			this.ReadString(r); //modelFile
			r.ReadInt32(); //nTextures
			r.ReadInt32(); //nPoints
			r.ReadInt32(); //nModels
			int bspLen = r.ReadInt32();
			
			long bspData = r.BaseStream.Position;
			this.ReadBspData(r);
			
			// Seeking from the recorded start by bspLen lands after the BSP data however far
			// ReadBspData read.
			r.BaseStream.Seek(bspData+bspLen, SeekOrigin.Begin);
			
		}
		
		public Type LoadType
		{
			get {
				return typeof(Mesh);
			}
		}
		
		public bool CanLoad(FileSystemNode n)
		{
			return n.info!=null && n.info.Extension.ToLower()==".pof";
		}
	}
}
