#nullable enable
namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// UiLayer に渡すパラメータの基底（各レイヤーが Param として継承する）
	/// </summary>
	public class UiLayerParameter
	{
	}
}
