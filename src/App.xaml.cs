/*
 * The WPF application class; its constructor adds nothing.
 */
using System.Windows;

namespace WordPressUploader
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
		}
	}
}
