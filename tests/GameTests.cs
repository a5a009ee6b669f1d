using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Snake.Tests
{
	/// <summary>
	/// Drives the program's own form and its SnakeControl as Main joins them.
	/// </summary>
	public class GameTests : IDisposable
	{
		private MainForm form;
		private SnakeControl snake;

		public GameTests()
		{
			this.form = new MainForm();
			this.form.Show();
			this.snake = (SnakeControl)this.form.Controls[0];
			Application.DoEvents();
		}

		public void Dispose()
		{
			this.form.Dispose();
		}

		#region helpers
		private object Field(string name)
		{
			return typeof(SnakeControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.snake);
		}
		private Point HeadPoint()
		{
			ArrayList points = (ArrayList)this.Field("snakePoints");
			return (Point)points[points.Count - 1];
		}
		private void Click(string menu)
		{
			foreach (MenuItem item in this.form.Menu.MenuItems)
			{
				if (item.Text == menu) item.PerformClick();
			}
		}
		#endregion

		[Fact]
		public void NewGameSetsTheSnakeMoving()
		{
			this.Click("New Game");
			Assert.Equal(5, this.snake.GetLength());
			Point start = this.HeadPoint();
			for (int i = 0; i < 100000 && this.HeadPoint() == start; ++i)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(1);
			}
			Assert.Equal(new Point(start.X + 4, start.Y), this.HeadPoint());
		}
	}
}
