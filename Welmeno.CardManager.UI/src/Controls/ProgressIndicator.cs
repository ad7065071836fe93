namespace Welmeno.CardManager.Controls
{
	/// <summary>
	/// The name the main window gives its busy indicator; it is the <see cref="LoadingIndicator"/>.
	/// </summary>
	public class ProgressIndicator : LoadingIndicator
	{
	}
}
