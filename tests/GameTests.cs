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
		/// Starts a game from the menu and pauses it, so that only Tick moves the snake, and moves the
		/// random snack off the board, so that no test eats it by chance.
		/// </summary>
		private void StartPaused()
		{
			this.Click("New Game");
			this.Click("Pause");
			this.SetField("snackPosition", new Point(-1, -1));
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
		/// <summary>
		/// Pumps the message loop until the timer has moved the head, with a generous bound.
		/// </summary>
		private Point WaitForMove()
		{
			Point start = this.HeadPoint();
			for (int i = 0; i < 100000 && this.HeadPoint() == start; ++i)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(1);
			}
			return this.HeadPoint();
		}
		/// <summary>
		/// Ticks until GameFinished is raised, at most the given number of ticks, while a timer closes
		/// the death box; returns the ticks taken, or -1.
		/// </summary>
		private int TickUntilDead(int most)
		{
			bool boxSeen = false;
			bool finishedAfterBox = false;
			int ticks = 0;
			EventHandler finished = delegate { finishedAfterBox = boxSeen; };
			Timer closer = new Timer();
			closer.Interval = 20;
			closer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.Text == "Snake Death")
					{
						boxSeen = true;
						open.Close();
						break;
					}
				}
			};
			this.snake.GameFinished += finished;
			closer.Start();
			while (!finishedAfterBox && ticks < most)
			{
				this.Tick();
				++ticks;
			}
			closer.Dispose();
			this.snake.GameFinished -= finished;
			return finishedAfterBox ? ticks : -1;
		}
		private Timer GameTimer()
		{
			return (Timer)this.Field("gameTimer");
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
			Assert.Equal(new Point(start.X + 4, start.Y), this.WaitForMove());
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
			Assert.Equal(90, this.GameTimer().Interval);
			this.EatAhead();
			Assert.Equal(90, this.GameTimer().Interval);
			this.GameTimer().Interval = 25;
			this.EatAhead();
			this.EatAhead();
			Assert.Equal(9, this.snake.GetLength());
			Assert.Equal(25, this.GameTimer().Interval);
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

		[Fact]
		public void RunningIntoAnyWallEndsTheGame()
		{
			foreach (Keys[] turns in new Keys[][] { new Keys[0], new Keys[] { Keys.Up }, new Keys[] { Keys.Down }, new Keys[] { Keys.Down, Keys.Left } })
			{
				this.StartPaused();
				foreach (Keys turn in turns)
				{
					this.Press(turn);
					this.Tick();
				}
				Assert.True(this.TickUntilDead(100) > 0);
				Assert.False(this.GameTimer().Enabled);
				Assert.Equal(5, this.snake.GetLength());
				Assert.Equal("Snake - game over, length 5", this.form.Text);
			}
		}

		[Fact]
		public void TurningIntoItsOwnBodyEndsTheGame()
		{
			this.StartPaused();
			foreach (Keys turn in new Keys[] { Keys.Down, Keys.Left })
			{
				this.Press(turn);
				this.Tick();
			}
			this.Press(Keys.Up);
			// The head reaches the body at the next tick; the top wall is four ticks away.
			Assert.InRange(this.TickUntilDead(3), 1, 2);
		}

		[Fact]
		public void PauseAndResumeOnlyDuringAGame()
		{
			Timer timer = this.GameTimer();
			this.Click("Resume");
			Assert.False(timer.Enabled);
			this.Click("New Game");
			this.Click("Pause");
			Assert.False(timer.Enabled);
			this.Click("Resume");
			Point head = this.HeadPoint();
			Assert.Equal(new Point(head.X + 4, head.Y), this.WaitForMove());
			this.Click("Pause");
			this.Press(Keys.Up);
			Assert.True(this.TickUntilDead(100) > 0);
			this.Click("Resume");
			Assert.False(timer.Enabled);
		}

		[Fact]
		public void ThePreviewIsPaintedInTheHeadAndBodyColoursOnTheBlockGrid()
		{
			this.snake.Head = Color.Blue;
			this.snake.Body = Color.Green;
			foreach (int size in new int[] { 4, 8 })
			{
				this.snake.BlockSize = size;
				this.snake.Refresh();
				Bitmap shot = new Bitmap(240, 240);
				using (Graphics g = Graphics.FromImage(shot))
				{
					g.CopyFromScreen(this.snake.PointToScreen(Point.Empty), Point.Empty, shot.Size);
				}
				for (int i = 0; i < 6; ++i)
				{
					Color expected = i == 4 ? Color.Blue : i == 5 ? Color.White : Color.Green;
					Assert.Equal(expected.ToArgb(), shot.GetPixel((2 + i) * size + 1, 2 * size + 1).ToArgb());
				}
				shot.Dispose();
			}
		}
	}
}
