/// <summary>
/// ZallaRex.Extensions
/// -> Utility : Singleton
/// </summary>
namespace ZallaRex.Utility
{
    public class Singleton<T> : UnityEngine.Object where T : Singleton<T>, new()
    {
        static T _Instance;

        /// <summary> The instance, created on first use. </summary>
        public static T Instance
        {
            get
            {
                Make();
                return _Instance;
            }
        }

        /// <summary> Creates the instance if there is none. </summary>
        public static void Make()
        {
            if (_Instance == null) _Instance = new T();
        }
    }
}
