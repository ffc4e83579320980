namespace Weldelia.Mobile.Views.Base
{
	/// <summary>
	/// What a menu entry does when chosen (WeldeliaMenuItem.TypeExec).
	/// </summary>
	public static class TipoExeucaoWeldeliaMenuItem
	{
		/// <summary>Shows the page or page model named by Target.</summary>
		public const int Page = 0;

		/// <summary>Runs Acao.</summary>
		public const int Acao = 1;
	}
}
