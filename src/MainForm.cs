using System;
using System.Drawing;
using System.Windows.Forms;


namespace Snake
{
	/// <summary>
	/// The program's window: the SnakeControl and the menu that starts, pauses and resumes it.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region members
		/// <summary>
		/// The game itself; it shows its preview snake until New Game is chosen.
		/// </summary>
		private SnakeControl snakeControl;
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public MainForm()
		{
			this.snakeControl = new SnakeControl();
			this.snakeControl.Dock = DockStyle.Fill;
			// The board's colour: Start, every move and every repaint paint it.
			this.snakeControl.BackColor = Color.White;
			this.snakeControl.SnakeLengthChanged += new EventHandler(this.OnSnakeLengthChanged);
			this.snakeControl.GameFinished += new EventHandler(this.OnGameFinished);

			this.Menu = new MainMenu(new MenuItem[] {
				new MenuItem("New Game", new EventHandler(this.OnNewGame)),
				new MenuItem("Pause", new EventHandler(this.OnPause)),
				new MenuItem("Resume", new EventHandler(this.OnResume))});
			this.ClientSize = new Size(240, 240);
			this.Text = "Snake";
			this.Controls.Add(this.snakeControl);
			// Keys must reach the control's OnKeyDown.
			this.ActiveControl = this.snakeControl;
		}
		#region menu and game events
		private void OnNewGame(object sender, EventArgs e)
		{
			this.snakeControl.Start();
			this.Text = "Snake";
		}
		private void OnPause(object sender, EventArgs e)
		{
			this.snakeControl.Pause();
		}
		private void OnResume(object sender, EventArgs e)
		{
			this.snakeControl.Resume();
		}
		private void OnSnakeLengthChanged(object sender, EventArgs e)
		{
			this.Text = "Snake - length " + this.snakeControl.GetLength().ToString();
		}
		private void OnGameFinished(object sender, EventArgs e)
		{
			this.Text = "Snake - game over, length " + this.snakeControl.GetLength().ToString();
		}
		#endregion
		/// <summary>
		/// The program's entry point
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
