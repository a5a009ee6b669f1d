using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Snake
{
	/// <summary>
	/// Summary description for SnakeControl.
	/// </summary>
	public class SnakeControl : System.Windows.Forms.Control
	{
		#region members
		/// <summary>
		/// Fires OnTick, which advances the snake one block per tick; Start sets the interval and
		/// every third snack can shorten it.
		/// </summary>
		private System.Windows.Forms.Timer gameTimer;
		/// <summary>
		/// Pixel size of one grid cell; positions, steps and the snack all move in multiples of it.
		/// </summary>
		private int blockSize = 4;
		private int initialSize = 5;
		/// <summary>
		/// True from Start until DoDead; Pause and Resume do nothing while it is false.
		/// </summary>
		private bool gameSession = false;

		private string snackSound = @"\Windows\MenuSel.wav";
		private string levelSound = @"\Windows\HWandSW.wav";
		private Color snakeBodyColor=Color.SaddleBrown;
		private Color snakeHeadColor=Color.Red;
		private Color snackColor=Color.Orange;


		/// <summary>
		/// Flag values passed to PlaySound; the code only combines SND_ASYNC with SND_FILENAME so a
		/// sound never stalls the timer thread.
		/// </summary>
		private enum Flags
		{
            SND_SYNC = 0x0000,  /* play synchronously (default) */
            SND_ASYNC = 0x0001,  /* play asynchronously */
            SND_NODEFAULT = 0x0002,  /* silence (!default) if sound not found */
            SND_MEMORY = 0x0004,  /* pszSound points to a memory file */
            SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
            SND_NOSTOP = 0x0010,  /* don't stop any currently playing sound */
            SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
            SND_ALIAS = 0x00010000, /* name is a registry alias */
            SND_ALIAS_ID = 0x00110000, /* alias is a predefined ID */
            SND_FILENAME = 0x00020000, /* name is file name */
            SND_RESOURCE = 0x00040004  /* name is resource name or atom */
        }

		[DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
		private static extern int PlaySound( string szSound, IntPtr hMod, int flags );

		/// <summary>
		/// Points ordered tail first: index 0 is the tail, and the last element is the head,
		/// painted in the head colour.
		/// </summary>
		protected ArrayList snakePoints;
		private int x;
		private int y;
		/// <summary>
		/// Last direction requested by a key; it is only applied on the next tick, so several
		/// presses between ticks leave only the final one.
		/// </summary>
		private Keys keyDirection;
		/// <summary>
		/// Direction actually moved in; OnTick refuses to set it to the exact opposite of itself.
		/// </summary>
		private Keys snakeDirection;
		private Point snackPosition = new Point(-1,-1);
		#endregion
		#region events
		public event EventHandler SnakeLengthChanged;
		public event EventHandler GameFinished;
		#endregion

		#region properties
		[
		Description("The snake block size"),
		Category("Snake")
		]
		public int BlockSize
		{
			get{return this.blockSize;}
			set 
			{
				this.blockSize=value;
				// Rebuilds the preview snake so its cells line up with the new size.
				this.DesignView();
				this.Invalidate();
			}
		}
		[
		Description("The Colour used for the snake's head"),
		Category("Snake")
		]
		public Color Head 
		{
			get{return this.snakeHeadColor;}
			set
			{
				this.snakeHeadColor=value;
				this.Invalidate();
			}
		}
		[
		Description("The Colour used for the snake's body"),
		Category("Snake")
		]
		public Color Body
		{
			get{return this.snakeBodyColor;}
			set
			{
				this.snakeBodyColor=value;
				this.Invalidate();
			}
		}
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public SnakeControl()
		{
			this.gameTimer = new Timer() ;
			this.gameTimer.Tick += new EventHandler(this.OnTick) ;
			// Gives the control a snake to paint before Start is called.
			this.DesignView();
		}
		/// <summary>
		/// Starts a new Game session  
		/// </summary>
		public void Start()
		{
			// Init Values
			this.x = blockSize*2 ; 
			// The loop below adds blockSize before each point, so with blockSize 4 the points are
			// x = 12, 16, 20, 24, 28 at y = 8, and the head is at 28.
			this.y = blockSize*2 ;
			this.keyDirection = Keys.Right ;
			this.snakeDirection = Keys.Right ;
		
			// Create new Snake 
			if(this.snakePoints != null)this.snakePoints.Clear();
			this.snakePoints = new ArrayList(initialSize);
			
			// Draw the initial Snake 
			Graphics gx = CreateGraphics();
			gx.Clear(this.BackColor);

			SolidBrush sbBody = new SolidBrush(this.snakeBodyColor);
			SolidBrush sbHead = new SolidBrush(this.snakeHeadColor);
			for(int i = 0 ; i < initialSize ; ++i)
			{
				this.x += this.blockSize;
				this.snakePoints.Add(new Point(x,y));
				if(i==initialSize-1)
					gx.FillRectangle(sbHead,x,y,this.blockSize,this.blockSize) ;
				else
					gx.FillRectangle(sbBody,x,y,this.blockSize,this.blockSize) ;
			}
			this.snackPosition = Point.Empty ;
			// Runs after the snake is built so the snack cannot be placed on it.
			this.CreateSnack(gx);
			sbHead.Dispose();
			sbBody.Dispose();
			gx.Dispose();
			// Set only after the board is drawn, so Resume cannot start the timer on a half-built
			// session.
			this.gameSession = true ;

			// Start Timer
			this.gameTimer.Interval = 100 ;
			this.gameTimer.Enabled = true ;

		}
		/// <summary>
		/// Override OnKeyDown so we can change direction of snake
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyData)
			{
					
				case Keys.Left:
				// Number keys mirror the arrows for phones without a direction pad: 4 left, 6
				// right, 2 up, 8 down.
				case Keys.D4:
					this.keyDirection = Keys.Left ;
					break;

				case Keys.Right:
				case Keys.D6:
					this.keyDirection = Keys.Right ;
					break;

				case Keys.Up:
				case Keys.D2:
					this.keyDirection = Keys.Up ;
					break;

				case Keys.Down:
				case Keys.D8:
					this.keyDirection = Keys.Down ;
					break;

				case Keys.D3:
					break;

				case Keys.D5:
					break;

				case Keys.D7:
					break;

							
				default:
					break;
			}
		}
		/// <summary>
		/// Makes the arrow keys input keys, so that dialog-key processing leaves them to OnKeyDown
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}
		#region Paint Routines
		/// <summary>
		/// Override default OnPaint to draw the snake
		/// </summary>
		/// <param name="e"></param>
		/// <remarks> 
		/// All the work to paint the Snake is done here
		/// </remarks>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gx = CreateGraphics();
			gx.Clear(this.BackColor);
			SolidBrush sbBody = new SolidBrush(this.snakeBodyColor);
			SolidBrush sbHead = new SolidBrush(this.snakeHeadColor);
			// A point off the board, (-1,-1), means no snack has been placed yet.
			if(this.snackPosition.X >= 0)
			{
				SolidBrush sbSnack = new SolidBrush(this.snackColor);
				gx.FillRectangle(sbSnack,this.snackPosition.X,this.snackPosition.Y,this.blockSize,this.blockSize);
				sbSnack.Dispose();
			}
				
			if(this.snakePoints != null)
			{
				for(int i = 0 ; i < this.snakePoints.Count; ++i)
				{
					Point ptl = (Point)this.snakePoints[i];
					if(i==this.snakePoints.Count-1)
						gx.FillRectangle(sbHead,ptl.X,ptl.Y,this.blockSize,this.blockSize);
					else
						gx.FillRectangle(sbBody,ptl.X,ptl.Y,this.blockSize,this.blockSize);
				}
			}
			sbBody.Dispose();
			sbHead.Dispose();
			gx.Dispose();

		}
		/// <summary>
		/// Routine to create the Snack
		/// </summary>
		/// <param name="gx"></param>
		private void CreateSnack(Graphics gx)
		{
			Random rand = new Random();
			// Picks a cell index and then scales it, so the snack is aligned to the same grid as
			// the snake. With a width of 240 and blockSize 4 there are 60 columns.
			int ax = rand.Next(0,this.ClientRectangle.Width/this.blockSize);
			int ay = rand.Next(0,this.ClientRectangle.Height/this.blockSize);

			ax *= this.blockSize ;
			ay *= this.blockSize ;
			Point pt = new Point(ax,ay);

			// Create a random snack location that does not fall on the snake
			while (this.snakePoints.Contains(pt))
			{
				ax = rand.Next(0,this.ClientRectangle.Width/this.blockSize);
				ay = rand.Next(0,this.ClientRectangle.Height/this.blockSize);
				ax *= this.blockSize ;
				ay *= this.blockSize;
				pt.X = ax;
				pt.Y = ay;
			}

			this.snackPosition.X = ax ;
			this.snackPosition.Y = ay ;
			SolidBrush sbSnack = new SolidBrush(this.snackColor);
		
			// fill the snack
			gx.FillRectangle(sbSnack,ax,ay,this.blockSize,this.blockSize);
			sbSnack.Dispose();


		}
		/// <summary>
		/// The timer routine to make the Snake think
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>		
		private void OnTick(object sender, EventArgs e)
		{
			// check for rules regarding new direction
			switch(this.keyDirection)
			{
				case Keys.Left :
					// A snake cannot turn straight back on itself; the opposite key is ignored and
					// the current direction is kept.
					if(this.snakeDirection != Keys.Right)
						this.snakeDirection = this.keyDirection ;
					break;
				case Keys.Right :
					if(this.snakeDirection != Keys.Left)
						this.snakeDirection = this.keyDirection ;
					break;
				case Keys.Up:
					if(this.snakeDirection != Keys.Down)
						this.snakeDirection = this.keyDirection ;
					break;
				case Keys.Down:
					if(this.snakeDirection != Keys.Up)
						this.snakeDirection = this.keyDirection ;
					break;
			}

			switch(this.snakeDirection)
			{
				case Keys.Left :
					this.x -= this.blockSize ;
					break;
				case Keys.Right :
					this.x += this.blockSize ;
					break;
				case Keys.Up :
					this.y -= this.blockSize ;
					break;
				case Keys.Down :
					this.y += this.blockSize ;
					break;
			}
			// Check for errors
			if(this.CheckForDeath())return ;

			// Draw the Snake
			Graphics gx = CreateGraphics();
			SolidBrush sbBody = new SolidBrush(this.snakeBodyColor);
			SolidBrush sbHead = new SolidBrush(this.snakeHeadColor);
			// the current point is the last one on the list
			Point current = (Point)this.snakePoints[this.snakePoints.Count-1] ;
			// redraw current point as snake body
			gx.FillRectangle(sbBody,
				current.X,
				current.Y,
				this.blockSize,this.blockSize);

			// Create a new point for the Snakes Head
			Point pt = new Point(this.x,this.y);
			gx.FillRectangle(sbHead,
				this.x,this.y,this.blockSize,this.blockSize);
			
			// add the new head to the snake			
			this.snakePoints.Add(pt);

			// check for SNACK
			if(pt == this.snackPosition)
			{
				// Play eating sound
				PlaySound(this.snackSound,IntPtr.Zero,(int)(Flags.SND_ASYNC | Flags.SND_FILENAME) );
				// send event and make new snack
				if(this.SnakeLengthChanged!=null)this.SnakeLengthChanged(this,EventArgs.Empty);

				// make the game play faster every 3 pieces of snack
				if(this.snakePoints.Count>1 && this.snakePoints.Count%3==0 && this.gameTimer.Interval>25)
				{
					PlaySound(this.levelSound,IntPtr.Zero,(int)(Flags.SND_ASYNC | Flags.SND_FILENAME) );
					// The Windows Forms Timer allows the new interval to be set while it runs.
					this.gameTimer.Interval -= 10 ;
				}
				// put new snack
				this.CreateSnack(gx);
			}
			else
			{
				// remove last point to keep the snake short
				// unless we just created a snack
				SolidBrush sbBackground = new SolidBrush(this.BackColor);
				Point blank = (Point)this.snakePoints[0];
				// When the head moves into the cell the tail is leaving, erasing that cell would
				// wipe the new head.
				if(pt!=blank)
					gx.FillRectangle(sbBackground,
						blank.X,
						blank.Y,
						this.blockSize,
						this.blockSize);

				// Length stays the same on a normal move because one point is added and one
				// removed; only a snack skips the removal.
				this.snakePoints.RemoveAt(0);
				sbBackground.Dispose();
			}

			sbHead.Dispose();
			sbBody.Dispose();
			gx.Dispose();
		}
		/// <summary>
		/// Checks if the snake hit a wall or himself
		/// </summary>
		/// <returns></returns>
		private bool CheckForDeath()
		{
			bool bRet = false ;
			// Check for Snake biting it's self
			// The head's new cell against the body; the tail is skipped, as it leaves its cell in this move.
			Point ptHead = new Point(this.x,this.y);
			for(int i = 1 ; i < this.snakePoints.Count-1; ++i)
			{
				Point ptBody = (Point)this.snakePoints[i];
				if(ptBody==ptHead)
				{
					this.DoDead();
					bRet = true;
				}
			}
			// Check all four walls
			if(this.x+this.blockSize > this.ClientRectangle.Width)
			{
				this.DoDead();
				bRet=true;
			}
			if(this.x<0)
			{
				this.DoDead();
				bRet=true;
			}
			if(this.y<0)
			{
				this.DoDead();
				bRet=true;
			}
			if(this.y+this.blockSize > this.ClientRectangle.Height)
			{
				this.DoDead();
				bRet = true;
			}
			return bRet ;
		}
		/// <summary>
		/// Ends the game session and reports the snake's length
		/// </summary>
		private void DoDead()
		{
			// The timer is stopped before the modal box, so no further ticks move the snake while
			// the message is shown.
			this.gameTimer.Enabled = false ;
			this.gameSession = false ;
			MessageBox.Show("Your snake was " + this.snakePoints.Count.ToString() + " long","Snake Death",MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			// Raised after the box is closed, so the host sees the final length.
			if(this.GameFinished!=null)this.GameFinished(this,EventArgs.Empty);
		}
		/// <summary>
		/// Freezes the game
		/// </summary>
		public void Pause()
		{
			// freeze all activity
			if(this.gameSession)this.gameTimer.Enabled = false ;
		}
		/// <summary>
		/// Resume Game if game paused
		/// </summary>
		public void Resume()
		{
			// resume activity
			if(this.gameSession)this.gameTimer.Enabled = true ;
		}
		#endregion

		#region helpers
		/// <summary>
		/// Get the length of the snake
		/// </summary>
		/// <returns></returns>
		public int GetLength()
		{
			// Counts blocks, head included.
			return this.snakePoints.Count;
		}
		/// <summary>
		/// Initialize the first screen view
		/// </summary>
		private void DesignView()
		{
			
			// Lays the starting snake from x = 2*blockSize with the head rightmost, for example x
			// = 8 to 24 at y = 8 with blockSize 4.
			this.snakePoints = new ArrayList() ;
			int x = 2*this.blockSize;
			for(int i = 0 ; i < this.initialSize ; ++i)
			{
				this.snakePoints.Add(new Point(x,2*this.blockSize)) ;
				x += this.blockSize ;
			}
		}
		#endregion

	}
}
