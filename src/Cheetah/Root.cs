/*
 * Builds the file system, resource manager and scene from a data directory, and sets itself as the
 * static Root.Instance.
 */
namespace Cheetah
{
	public class Root
	{
		public static Root Instance;

		public UserInterface UserInterface;
		public Scene Scene;
		public ResourceManager ResourceManager;
		public FileSystem FileSystem;
		public bool IsAuthoritive;

		public Root(string dataDirectory)
		{
			Instance = this;
			FileSystem = new FileSystem(dataDirectory);
			ResourceManager = new ResourceManager();
			Scene = new Scene();
		}
	}
}
