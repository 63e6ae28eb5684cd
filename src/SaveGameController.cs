using System;
using System.IO;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.Serialization;
using UnityEngine;

public class SaveGameController
{
		private string fileName;
		// Set when the file is there but could not be loaded, until Save has copied it aside.
		private bool keepUnloadedFile;

		public SaveGameController ()
		{
				// Under persistentDataPath, so the file lives outside the install folder.
				fileName = Path.Combine (Application.persistentDataPath, "SaveGame.focalpoint");
				Debug.Log (fileName);
		}

		public void Save (SaveGame game)
		{
				string serializedJSON = JsonConvert.SerializeObject (game);
				Debug.Log ("Saving JSON: " + serializedJSON);
				if (keepUnloadedFile) {
						File.Copy (fileName, fileName + ".bak", true);
						keepUnloadedFile = false;
				}
				// Overwrites the whole file on every save.
				File.WriteAllText (fileName, serializedJSON);
		}

		public SaveGame Load ()
		{
				SaveGame result = null;
		
				try {
						string jsonSaveGame = File.ReadAllText (fileName);
						Debug.Log ("Deserializing JSON save game: " + jsonSaveGame);
						result = JsonConvert.DeserializeObject<SaveGame> (jsonSaveGame);
				} catch (Exception ex) {
						// A missing file is the normal first run, so no error is logged. Any other
						// failure also starts a fresh game, and the next Save first copies the old
						// file to SaveGame.focalpoint.bak.
						if (ex.GetType () != typeof(FileNotFoundException)) {
								Debug.LogError ("Error loading save game file. Starting fresh. " + ex.Message);
								keepUnloadedFile = true;
						}
				}
				
				// Also covers JSON that deserializes to null.
				if (result == null) {
						Debug.Log ("Creating new save game");
						result = new SaveGame ();
				}

				return result;
		}
}

public sealed class VersionDeserializationBinder : SerializationBinder
{
		public override Type BindToType (string assemblyName, string typeName)
		{
				// Returns null when either name is empty.
				if (!string.IsNullOrEmpty (assemblyName) && !string.IsNullOrEmpty (typeName)) {
						Type typeToDeserialize = null;
						
						// The stored assembly name is ignored and the type name is resolved
						// against the running assembly.
						assemblyName = System.Reflection.Assembly.GetExecutingAssembly ().FullName;
						
						// The following line of code returns the type. 
						typeToDeserialize = Type.GetType (String.Format ("{0}, {1}", typeName, assemblyName));

						return typeToDeserialize;
				}
				return null;
		}
}
