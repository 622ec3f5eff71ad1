/*
 * Builds a 3D block model from a texture: each opaque pixel on the boundary of the shape becomes a
 * cube whose outer sides go into one vertex-coloured edge mesh, and two textured quads cover the
 * front and back. Voxelate reads the pixels, has GetVertCountForImage count the vertices the edge
 * mesh will need, allocates arrays of exactly that size, then fills them face by face through
 * AddFace, which appends at the FaceCount and BuiltVertCount counters. Start runs this by itself
 * when an image is assigned and nothing has been built yet.
 */
using UnityEngine;

public class Voxelator : MonoBehaviour {

	public GameObject EdgeMesh;
	public GameObject FrontFace;
	public GameObject BackFace;
	
	public float BlockSize;
	public float Thickness;
	float ZOffset = 0.002f;
	public Texture2D SourceImage;
	
	private int ImageWidth;
	private int ImageHeight;
	private Color[] Pixels;
	private Color[] Colors;
	private Vector3[] Verts;
	private int[] Triangles;
	private int FaceCount;
	private int BuiltVertCount;
	
	void Start() {
		if (SourceImage && BuiltVertCount == 0) {
			Debug.Log("source image set ... going to voxelate automagically");
			Voxelate();
		}
	}
	
	public void Voxelate() {
		if (BlockSize == 0) {
			// Defaults scale with width; for a 64-pixel-wide image, BlockSize = 64/64/5 + 64/400 =
			// 0.2 + 0.16 = 0.36 and Thickness = 1 * 5 = 5, so the model is 0.36 * 5 = 1.8 units
			// deep.
			BlockSize = ((64f / SourceImage.width) / 5f) + (SourceImage.width / 400f);
		}
		if (Thickness == 0) {
			Thickness = (SourceImage.width / 64f) * 5f;
		}
		
		// imagePixels also sets ImageWidth and ImageHeight, which the vertex count and the mesh
		// build both read, so it has to run first.
		Pixels = imagePixels();
		int VertCount = GetVertCountForImage();
		Mesh m = CreateEdgeMesh (VertCount);
		// EdgeMesh must carry a MeshFilter; the MeshCollider is optional.
		MeshFilter edgeMF = (MeshFilter)EdgeMesh.GetComponent(typeof(MeshFilter));
		edgeMF.mesh = m;
		
		MeshCollider edgeCollider = (MeshCollider)EdgeMesh.GetComponent(typeof(MeshCollider));
		if (edgeCollider != null) {
			edgeCollider.sharedMesh = edgeMF.mesh;
		}

		Vector3[] verts = new Vector3[4];
		// ImageWidth/2 is integer division; the z value puts the quad ZOffset in front of the
		// blocks' front plane at BlockSize*Thickness/2, so it does not sit exactly on their faces.
		verts[0] = new Vector3(-(ImageWidth/2) * BlockSize,-(ImageHeight/2) * BlockSize,ZOffset+((BlockSize*Thickness)/2));
		verts[1] = new Vector3((ImageWidth/2) * BlockSize,-(ImageHeight/2) * BlockSize,ZOffset+((BlockSize*Thickness)/2));
		verts[2] = new Vector3(-(ImageWidth/2) * BlockSize, (ImageHeight/2) * BlockSize,ZOffset+((BlockSize*Thickness)/2));
		verts[3] = new Vector3((ImageWidth/2) * BlockSize,(ImageHeight/2) * BlockSize,ZOffset+((BlockSize*Thickness)/2));
		CreateFaceMesh(verts,FrontFace);
	
		// The back quad sits the same distance behind the blocks' back plane.
		Vector3[] verts2 = new Vector3[4];
		verts2[0] = new Vector3(-(ImageWidth/2) * BlockSize,-(ImageHeight/2) * BlockSize,-(ZOffset+((BlockSize*Thickness)/2)));
		verts2[1] = new Vector3((ImageWidth/2) * BlockSize,-(ImageHeight/2) * BlockSize,-(ZOffset+((BlockSize*Thickness)/2)));
		verts2[2] = new Vector3(-(ImageWidth/2) * BlockSize, (ImageHeight/2) * BlockSize,-(ZOffset+((BlockSize*Thickness)/2)));
		verts2[3] = new Vector3((ImageWidth/2) * BlockSize,(ImageHeight/2) * BlockSize,-(ZOffset+((BlockSize*Thickness)/2)));

		CreateFaceMesh(verts2,BackFace);
	}
	
	void CreateFaceMesh(Vector3[] vertices, GameObject face) {
				// UVs come out as (0,0), (1,0), (0,1), (1,1), matching the corner order
				// bottom-left, bottom-right, top-left, top-right of the vertices passed in, so the
				// whole texture spans the quad; triangles 0-1-3 and 0-3-2 split it along that
				// diagonal.
				Vector2[] uvs = new Vector2[4];
		int[] tris = new int[6];
		Mesh m = new Mesh();
		int x = 0;
		for (float j=0;j<2;j++) {
			for (float i=0;i<2;i++) {
				uvs[x++] = new Vector2(i * 1,j * 1);
			}
		}

		tris[0] = 0;
		tris[1] = 1;
		tris[2] = 3;
		tris[3] = 0;
		tris[4] = 3;
		tris[5] = 2;

		m.vertices = vertices;
		m.uv = uvs;
		m.triangles = tris;
		m.RecalculateNormals();
		
		MeshFilter mf = (MeshFilter)face.GetComponent(typeof(MeshFilter));
		MeshRenderer mr = (MeshRenderer)face.GetComponent(typeof(MeshRenderer));
		
		mf.mesh = m;
		m.RecalculateBounds();
		// Reading mr.material gives this renderer its own material instance, so other objects
		// sharing the material keep their texture.
		mr.material.mainTexture = SourceImage;
	}
	
	Mesh CreateEdgeMesh(int VertCount) {
		Mesh m = new Mesh();
		m.Clear();
		
		Colors = new Color[VertCount];
		Verts = new Vector3[VertCount];
		Triangles = new int[VertCount];
		// AddFace appends from these counters, so each build starts them at zero.
		FaceCount = 0;
		BuiltVertCount = 0;
		
		int ImageSize = ImageWidth*ImageHeight;
		// Pixel i sits in column i % ImageWidth and row i / ImageWidth; GetPixels returns the
		// bottom row first, so higher rows get higher y.
		for(int i = 0; i < (ImageWidth*ImageHeight); i++) {
			if (Pixels[i].a != 0) {
				Vector3 offset=new Vector3((-(ImageWidth/2) + ((i % ImageWidth))) * BlockSize,(Mathf.Floor(i/ImageWidth)-(ImageHeight/2)) * BlockSize,(BlockSize*Thickness)/2);
				Vector3 v0=new Vector3(BlockSize, BlockSize, 0)*1+offset;					
				Vector3 v1=new Vector3(0, BlockSize, 0)*1+offset;
				Vector3 v2=new Vector3(BlockSize, 0, 0)*1+offset;
				Vector3 v3=new Vector3(0, 0, 0)*1+offset;
				Vector3 v4=new Vector3(BlockSize, BlockSize, (-BlockSize*Thickness))*1+offset;					
				Vector3 v5=new Vector3(0, BlockSize, (-BlockSize*Thickness))*1+offset;
				Vector3 v6=new Vector3(BlockSize, 0, (-BlockSize*Thickness))*1+offset;
				Vector3 v7=new Vector3(0, 0, (-BlockSize*Thickness))*1+offset;
				
				Color c = Pixels[i];

				bool edgeExists = false;
				// A side is built when the neighbour there is transparent or the pixel lies on the
				// image border; these four tests must stay identical to GetVertCountForImage,
				// because the arrays were sized from its count.
				if ((i >= 1 && Pixels[i-1].a == 0) || (i % ImageWidth == 0)) {
					//left side
					AddFace(v7,v3,v1,v5,c);
					edgeExists = true;
				}
				if ((i < (ImageSize-1) && Pixels[i+1].a == 0) || (i % ImageWidth == (ImageWidth-1))) {
					//right side side
					AddFace(v2,v6,v4,v0,c);
					edgeExists = true;
				}
				if ((i < (ImageSize-ImageWidth) && Pixels[i+ImageWidth].a == 0) || i >= (ImageSize-ImageWidth)) {
					//top  
					AddFace(v1,v0,v4,v5,c);
					edgeExists = true;
				}
				if ((i >= (ImageWidth) && Pixels[i-ImageWidth].a == 0) || i < ImageWidth) {
					//bottom
					AddFace(v7,v6,v2,v3,c);
					edgeExists = true;
				}
				// Front and back faces are added only for pixels with at least one open side;
				// fully enclosed pixels produce no geometry and are covered by the textured quads.
				if (edgeExists) {
					AddFace(v3,v2,v0,v1,c);
					AddFace(v7,v5,v4,v6,c);
				}
			}
		}

		m.vertices = Verts;
		m.triangles = Triangles;
		m.colors = Colors;
		
		// UVs stay zero; colour comes from the per-vertex Colors.
		Vector2[] uvs = new Vector2[m.vertices.Length];
		m.uv = uvs;
		
		m.RecalculateNormals();
		m.RecalculateBounds();
		m.Optimize();
		
		return m;
	}
	
	void AddFace(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Color c) {
		// Each face gets six vertices of its own, forming triangles v1-v2-v3 and v3-v4-v1, so no
		// vertex is shared between faces and each face keeps one flat colour.
		Verts[BuiltVertCount] = v1;
		Verts[BuiltVertCount+1] = v2;
		Verts[BuiltVertCount+2] = v3;
		
		Verts[(BuiltVertCount+3)] = v3;
		Verts[(BuiltVertCount+4)] = v4;
		Verts[(BuiltVertCount+5)] = v1;
		
		Triangles[BuiltVertCount]=BuiltVertCount;
		Triangles[(BuiltVertCount+1)]=(BuiltVertCount+1);
		Triangles[(BuiltVertCount+2)]=(BuiltVertCount+2);
		
		Triangles[(BuiltVertCount+3)]=(BuiltVertCount+2);
		Triangles[(BuiltVertCount+4)]=(BuiltVertCount+4);
		Triangles[(BuiltVertCount+5)]=BuiltVertCount;
		
		// FaceCount*6 equals BuiltVertCount here, so the colours cover exactly the six vertices
		// just written.
		for (int i=FaceCount*6;i<(FaceCount*6)+6;i++) {
			Colors[i]=c;
		}

		FaceCount++;
		BuiltVertCount = FaceCount*6;
	}
	
	/// <summary>
	/// Empties the model before a new image, or to leave an empty view: the three meshes, the
	/// counters AddFace appends at and SourceImage.
	/// </summary>
	public void CleanReset() {
		foreach (GameObject part in new GameObject[] { EdgeMesh, FrontFace, BackFace }) {
			((MeshFilter)part.GetComponent(typeof(MeshFilter))).mesh = new Mesh();
		}
		FaceCount = 0;
		BuiltVertCount = 0;
		SourceImage = null;
	}
	
	Color[] imagePixels () {
		ImageHeight = SourceImage.height;
		ImageWidth = SourceImage.width;
		// Reads the whole top mip level; Unity throws if the texture is not marked readable.
		Color[] pixels = SourceImage.GetPixels(0,0,ImageWidth,ImageHeight);
		
		return pixels;
	}
	
	int GetVertCountForImage() {
		// Example: a lone opaque pixel with a transparent neighbour or the border on all four
		// sides needs 4 * 6 + 12 = 36 vertices.
		int edge = 0;
		int ImageSize = ImageWidth*ImageHeight;
		
		for(int i = 0; i < (ImageWidth*ImageHeight); i++) {
			Color c = Pixels[i];
			if (c.a != 0) {
				bool hasEdge = false;
				if ((i >= 1 && Pixels[i-1].a == 0) || (i % ImageWidth == 0)) {
					//left side
					edge += 6;
					hasEdge = true;
				}
				if ((i < (ImageSize-1) && Pixels[i+1].a == 0) || (i % ImageWidth == (ImageWidth-1))) {
					//right side side
					edge += 6;
					hasEdge = true;
				}
				if ((i < (ImageSize-ImageWidth) && Pixels[i+ImageWidth].a == 0) || i >= (ImageSize-ImageWidth)) {
					//top					
					edge += 6;
					hasEdge = true;
				}
				if ((i >= (ImageWidth) && Pixels[i-ImageWidth].a == 0) || i < ImageWidth) {
					//bottom
					edge += 6;
					hasEdge = true;
					
				}
				// The 12 covers the front and back faces that CreateEdgeMesh adds for any pixel
				// with an open side.
				if (hasEdge)	edge += 12;
			}
		}
		
		return edge;
	}
}
