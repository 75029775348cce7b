/*
 * Hands out GameObjects, Meshes and Materials from pools that grow on demand. Each Get call
 * advances a cursor, reuses the existing item while the cursor is below the count of items already
 * created, and otherwise creates and appends a new one. ResetPools strips and deactivates the
 * objects handed out since the last reset. It also destroys the handed-out meshes and empties the
 * mesh list, clears the handed-out materials' main textures, and rewinds every cursor to -1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalrania.Unpack.Generation {

public class Pooler : ScriptableObject {

	public List<GameObject> gameObjects = new List<GameObject>();
	public List<Mesh>       meshes      = new List<Mesh>();
	public List<Material>   materials   = new List<Material>();

	private int nbAvailableObject = 0;
	private int nbAvailableMesh   = 0;
	private int nbAvailableMaterial   = 0;

	private int currentObject   = -1;
	private int currentMesh     = -1;
	private int currentMaterial = -1;

	public Shader defaultShader;

	public GameObject GetGameObject(){
		currentObject++;

		if(currentObject < nbAvailableObject){
			gameObjects[currentObject].gameObject.SetActive(true);
			return gameObjects[currentObject].gameObject;
		}else{
			// New objects get a MeshFilter and a MeshRenderer, and they are active when created.
			nbAvailableObject++;
			GameObject obj = new GameObject();
			obj.AddComponent<MeshFilter>();
			obj.AddComponent<MeshRenderer>();

			gameObjects.Add(obj);

			return obj;
		}
	}

	public Mesh GetMesh(){
		currentMesh++;

		if(currentMesh+1 < nbAvailableMesh){
			meshes[currentMesh].Clear();
			return meshes[currentMesh];
		}else{
			Mesh mesh = new Mesh();
			mesh.Clear(false);

			meshes.Add(mesh);

			nbAvailableMesh++;
			return mesh;
		}
	}

	public Material GetMaterial(){
		currentMaterial++;

		if(currentMaterial < nbAvailableMaterial){
			return materials[currentMaterial];
		}else{
			// New materials are built on the shader held in Blender.shaderDiffuse.
			Material mat = new Material( Blender.shaderDiffuse );
			materials.Add(mat);
			nbAvailableMaterial++;
			return mat;
		}
	}

	public void ResetPools(){
		for(int i=0; i<=currentObject; i++){
			if (gameObjects[i].GetComponent<MeshCollider>() != null)
				DestroyImmediate(gameObjects[i].GetComponent<MeshCollider>());

			gameObjects[i].transform.position = Vector3.zero;
			gameObjects[i].transform.rotation = Quaternion.identity;
			gameObjects[i].transform.localScale = Vector3.one;
			gameObjects[i].SetActive(false);

			/* Remove materials */
			gameObjects[i].GetComponent<MeshRenderer>().sharedMaterials = new Material[0];
			gameObjects[i].GetComponent<MeshRenderer>().enabled = false;

			if(gameObjects[i].GetComponent<LODGroup> () != null ){
				Destroy( gameObjects[i].GetComponent<LODGroup>() );
			}

			gameObjects[i].tag = "Untagged";
		}
		for(int i=0; i<=currentMesh; i++){
			meshes[i].Clear(false);
			Destroy( meshes[i] );
		}
		// Because the list is emptied and its count is zeroed, GetMesh creates fresh meshes after
		// every reset.
		meshes.Clear();
		nbAvailableMesh = 0;

		for(int i=0; i<=currentMaterial; i++){
			materials[i].mainTexture = null;
		}
		currentMaterial = -1;

		currentObject   = -1;
		currentMesh     = -1;
	}
}

}
