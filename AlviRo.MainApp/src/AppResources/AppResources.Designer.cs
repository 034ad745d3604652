namespace AlviRo.MainApp.AppResources
{
    /// <summary>
    /// Strongly typed access to the app's string resources (AppResources.resx).
    /// </summary>
    public class AppResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AlviRo.MainApp.AppResources.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>The home label the app bar highlights: 推荐.</summary>
        public static string IndexTitle
        {
            get { return ResourceManager.GetString("IndexTitle"); }
        }

        /// <summary>猜你喜欢.</summary>
        public static string GuessYou
        {
            get { return ResourceManager.GetString("GuessYou"); }
        }
    }
}
