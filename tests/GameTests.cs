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
		private void SetField(string name, object value)
		{
			typeof(SnakeControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.snake, value);
		}
		/// <summary>
		/// Runs one timer tick by hand, as the paused timer would.
		/// </summary>
		private void Tick()
		{
			typeof(SnakeControl).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.snake, new object[] { null, EventArgs.Empty });
		}
		/// <summary>
		/// Starts a game from the menu and pauses it, so that only Tick moves the snake.
		/// </summary>
		private void StartPaused()
		{
			this.Click("New Game");
			this.Click("Pause");
		}
		/// <summary>
		/// Puts the snack in the cell to the right of the head and moves onto it.
		/// </summary>
		private void EatAhead()
		{
			this.SetField("snackPosition", new Point(this.HeadPoint().X + 4, this.HeadPoint().Y));
			this.Tick();
		}
		/// <summary>
		/// Delivers a key as the message loop does: PreProcessMessage first, then the window procedure.
		/// </summary>
		private void Press(Keys key)
		{
			Message msg = Message.Create(this.snake.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			if (!this.snake.PreProcessMessage(ref msg))
			{
				typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.snake, new object[] { msg });
			}
		}
		private int Interval()
		{
			return ((Timer)this.Field("gameTimer")).Interval;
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

		[Fact]
		public void EatingASnackGrowsTheSnakeAndPlacesANewSnack()
		{
			this.StartPaused();
			int raised = 0;
			this.snake.SnakeLengthChanged += delegate { ++raised; };
			this.EatAhead();
			Assert.Equal(6, this.snake.GetLength());
			Assert.Equal(1, raised);
			Assert.Equal("Snake - length 6", this.form.Text);
			Point snack = (Point)this.Field("snackPosition");
			Assert.True(snack.X % 4 == 0 && snack.Y % 4 == 0 && snack.X >= 0 && snack.X < 240 && snack.Y >= 0 && snack.Y < 240);
			Assert.DoesNotContain(snack, ((ArrayList)this.Field("snakePoints")).ToArray());
		}

		[Fact]
		public void EveryThirdLengthSpeedsUpWhileTheIntervalIsAbove25()
		{
			this.StartPaused();
			this.EatAhead();
			Assert.Equal(90, this.Interval());
			this.EatAhead();
			Assert.Equal(90, this.Interval());
			((Timer)this.Field("gameTimer")).Interval = 25;
			this.EatAhead();
			this.EatAhead();
			Assert.Equal(9, this.snake.GetLength());
			Assert.Equal(25, this.Interval());
		}

		[Fact]
		public void AnArrowKeyFromTheMessageLoopTurnsTheSnake()
		{
			this.StartPaused();
			this.Press(Keys.Down);
			this.Tick();
			Assert.Equal(new Point(28, 12), this.HeadPoint());
		}

		[Fact]
		public void SteeringRules()
		{
			this.StartPaused();
			// An exact reversal is ignored.
			this.Press(Keys.Left);
			this.Tick();
			Assert.Equal(new Point(32, 8), this.HeadPoint());
			// Of several presses between two ticks the last one counts; 8 is down.
			this.Press(Keys.D2);
			this.Press(Keys.D8);
			this.Tick();
			Assert.Equal(new Point(32, 12), this.HeadPoint());
			this.Press(Keys.D6);
			this.Tick();
			Assert.Equal(new Point(36, 12), this.HeadPoint());
			this.Press(Keys.D2);
			this.Tick();
			Assert.Equal(new Point(36, 8), this.HeadPoint());
			this.Press(Keys.D8);
			this.Tick();
			Assert.Equal(new Point(36, 4), this.HeadPoint());
			this.Press(Keys.D4);
			this.Tick();
			Assert.Equal(new Point(32, 4), this.HeadPoint());
		}
	}
}
