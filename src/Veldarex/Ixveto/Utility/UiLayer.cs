/*
 * Contract for a layer run by UiLayerManager. It is initialized with its manager, layer number and
 * data, then activated, deactivated, shown or hidden, each step awaited.
 */
#nullable enable
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UniRx;

namespace Veldarex.Ixveto.Utility
{
	public abstract class UiLayer : SerializedMonoBehaviour
	{
		public abstract UniTask<Unit> Initialize(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter data);
		public abstract UniTask<Unit> Activate();
		public abstract UniTask<Unit> Deactivate();
		public abstract UniTask<Unit> ToVisible();
		public abstract UniTask<Unit> ToInvisible();
	}
}
