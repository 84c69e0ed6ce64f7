/*
 * Creates one shared T with new T() on the first Instance read, then keeps returning it.
 */
#nullable enable
namespace Veldarex.Ixveto.Utility
{
	public class Singleton<T> where T : class, new()
	{
		protected static T? mInstance = null;

		public static T Instance
		{
			get
			{
				if (mInstance == null) mInstance = new T();
				return mInstance;
			}
		}

		protected Singleton()
		{
			// empty
		}
	}
}
