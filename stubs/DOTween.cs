// Stand-in for DOTween (DG.Tweening), a third-party engine asset that the game's files import but
// do not call: the namespace alone is declared.
namespace DG.Tweening
{
	public static class Declared { }
}
