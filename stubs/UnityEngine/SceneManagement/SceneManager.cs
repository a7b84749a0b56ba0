// Stand-in for UnityEngine.SceneManagement.SceneManager: scene loads through Engine's scene loader.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Engine.QueueSceneLoad(sceneName, false);
		}
	}
}
