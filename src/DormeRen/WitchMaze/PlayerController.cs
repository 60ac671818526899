/*
 * Moves a grid-based character across a tile map: each move slides it from its cell to the
 * farthest free cell in one direction, stopping at a wall, the map edge or a closed gate. Input
 * comes from a mouse or touch release in Update, resolved against the player's tile, or from
 * game-pad calls to MoveByDirection. Both feed LetMoveNow, which starts a LeanTween slide. cellX
 * and cellY change only when a slide ends, or when a portal or gate trigger overrides them.
 * Trigger callbacks handle pickups, hazards, portals, gates and the exit door and report to
 * WitchMazeGame, whose started, completed and isPaused flags gate all input.
 */
using UnityEngine;
using X_UniTMX;

namespace DormeRen.WitchMaze
{
    public class PlayerController: MonoBehaviour {
        [Header ("Direction & Postion")]
        public float speed = 10; // moving speed
        /// <summary>
        /// Facing direction, set together with targetDirection on each move; swipeDirection also
        /// returns it when it finds no swipe.
        /// </summary>
        public Direction direction = Direction.Left; // default direction is left
        public Direction targetDirection = Direction.Left;
        public SoundController soundController;
		public WitchMazeGame game; // reference to the game
		public WitchMazeMapLoader mapLoader; // mapLoader load the map

        [Header ("Sprites")]
        public Sprite upSprite; // direction up sprite
        [Header ("Sprites")]
        public Sprite leftSprite; // direction left sprite
        [Header ("Sprites")]
        public Sprite rightSprite; // direction right sprite
        [Header ("Sprites")]
        public Sprite downSprite; // direction down sprite

		public int initX, initY; // init position of the character
		public int cellX, cellY; //current cell position of the character
		/// <summary>
		/// Destination cell of the current slide, copied into cellX and cellY when its tween
		/// completes.
		/// </summary>
		int targetX, targetY;

		/// <summary>
		/// While true, Update ignores input, MoveByDirection returns early and CanMove returns
		/// false.
		/// </summary>
		public bool isMoving = false; // indicate whether the character is moving or not
		bool hasInput = false; // input signal
		/// <summary>
		/// Set by picking up a key; the exit door ends the level only when this is true.
		/// </summary>
		bool hasKey = false; // has a key for exit door

		public int candyNum = 0;
		/// <summary>
		/// Shield charges: each potion adds one and each enemy touched with a charge spends one.
		/// With none, any enemy or gun projectile kills.
		/// </summary>
		int potionNum = 0;
		/// <summary>
		/// Zone of the portal last entered, compared with the partner's zone so the arrival portal
		/// does not send the player straight back. Cleared when a slide completes or when leaving a
		/// portal while moving.
		/// </summary>
		int lastZone = 0;
		/// <summary>
		/// True from a teleport until the player leaves a portal while moving; while set, entering
		/// a portal resumes the slide instead of teleporting.
		/// </summary>
		bool isAtPortal = false;

		Direction inputDirection;
        public bool floating = true; // enable the floating effect
        public float floatingSpeed = 2;
		public float offsetY = 0.2f;

        /// <summary>
        /// Set after a game-pad move starts a slide; while set, Update skips touch handling until
        /// the tween completion clears it.
        /// </summary>
        bool isControlByGamePad = false;

        [Header ("Items")]
        public GameObject shield;
        /// <summary>
        /// The exit door, found once in Start and opened when a key is collected.
        /// </summary>
        Door targetDoor; // the exit door

        [Header ("Spotlight")]
        public bool showSpotLight = true;
		public CameraFilterPack_FX_Spot spotLightFx;
        /// <summary>
        /// Fills in missing scene references before any Start runs, so Start and the trigger
        /// callbacks can use game and soundController.
        /// </summary>
        void Awake () {
            
            if (game == null) {
				game = FindObjectOfType<WitchMazeGame> ();
			}
            if (soundController == null) {
                soundController = FindObjectOfType<SoundController>();
            }
        }

        public void Start () {
            
            if (mapLoader == null) {
				mapLoader = FindObjectOfType<WitchMazeMapLoader> ();
			}
            
			// Records the cell set on the component as the spawn cell, then snaps the transform to
			// that cell's position.
			initX = cellX;
			initY = cellY;
			LetMoveTo (cellX, cellY);
			
			targetDoor = FindObjectOfType<Door> ();
		}

		/// <summary>
		/// Stops the current slide without completing it, so its completion callback does not run
		/// and cellX/cellY keep their old values.
		/// </summary>
		public void LetStop () {
			isMoving = false;
			LeanTween.cancel(this.gameObject);
		}

		/// <summary>
		/// Clears per-attempt state; position and cell are left unchanged.
		/// </summary>
		public void Reset () {
			LeanTween.cancel(this.gameObject);
			isMoving = false;
			isControlByGamePad = false; // the cancelled tween no longer clears it
			hasInput = false;
			hasKey = false;
			isAtPortal = false;
			candyNum = 0;
			potionNum = 0;
			shield.SetActive(false); // no charge, no shield
			lastZone = 0;
		}

        // swip
        public float tSensitivity = 50f;
        float swipe_Initial_X;
        float swipe_Final_X;
        float swipe_Initial_Y;
        float swipe_Final_Y;
        public int toucheCount;
        float present_Input_X;
        float present_Input_Y;
        float angle;
        float swipe_Distance;
        public bool swipeDown;
        public bool swipeUp;
        public bool swipeRight;
        public bool swipeLeft;

        public void Update () {
			// Nothing is read while the game is not running or is paused, and touch is ignored
			// during any slide or game-pad-driven slide.
			if (!game.started || game.completed || game.isPaused) return;
            
			if (isMoving == true || isControlByGamePad) return;
           
			// hasInput is cleared every frame, so a direction acts only on the frame the release
			// is read.
			hasInput = false;
            
            if (!isMoving)
            {

                // Swipe start at first touch
                if (Input.GetKeyDown(KeyCode.Mouse0) && toucheCount == 0)
                {
                    // The press position is stored, but the direction below is decided only by
                    // where the release lands.
                    swipe_Initial_X = Input.mousePosition.x;
                    swipe_Initial_Y = Input.mousePosition.y;
                    toucheCount = 1;
                }

                // Touching for flick or swipe
                if (Input.GetKeyUp(KeyCode.Mouse0))
                {
                    if (toucheCount == 1) // swipe verification
                    {
                        swipe_Final_X = Input.mousePosition.x;
                        swipe_Final_Y = Input.mousePosition.y;

                        // The release point is cast onto objects on the "plane" layer; a release
                        // that misses it is dropped.
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit hit;
                        int layerMask = LayerMask.GetMask("plane");
                        if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
                        {
                            Vector2 hitPoint = new Vector2(hit.point.x, hit.point.y);
                            Vector2 curPoint = new Vector2(transform.position.x, transform.position.y);
                            // Both points become tile indices so the comparison is in cells, not
                            // world units.
                            hitPoint = mapLoader.GetMap().WorldPointToTileIndex(hitPoint);
                            curPoint = mapLoader.GetMap().WorldPointToTileIndex(curPoint);
                            
                            float distance = Vector2.Distance(hitPoint, curPoint);
                            if (distance > 0)
                            {
                                float offsetX = Mathf.Abs(hitPoint.x - curPoint.x);
                                float offsetY = Mathf.Abs(hitPoint.y - curPoint.y);
                                // The larger axis offset decides the direction. Example: player at
                                // tile (3,5), release at (7,6): offsetX 4 > offsetY 1, so Right.
                                // Equal offsets such as (5,7) give no input, and a release on the
                                // player's own tile has distance 0 and also gives none.
                                if (offsetX > offsetY)
                                {
                                    hasInput = true;
                                    if (hitPoint.x > curPoint.x)
                                    {
                                        inputDirection = Direction.Right;
                                        // Only a rightward input hides the first-play guide.
                                        game.HideGuide();

                                    }
                                    else
                                        inputDirection = Direction.Left;
                                }
                                else if(offsetX < offsetY)
                                {
                                    hasInput = true;
                                    if(hitPoint.y > curPoint.y)
                                        inputDirection = Direction.Up;
                                    else
                                        inputDirection = Direction.Down;
                                }
                            }
                        }
                    }
                    // Reset on every release so the next press starts a new gesture.
                    toucheCount = 0;
                }
            }

            // player always moves
            if (hasInput && CanMove(inputDirection))
            {
                LetMoveNow(inputDirection);
            }
        }

        /// <summary>
        /// Let player move 
        /// </summary>
        /// <param name="inputDirection"></param>
        void LetMoveNow(Direction inputDirection)
        {
            // Both direction fields are set before LetMoveTowardDirection, which reads
            // targetDirection to choose the slide.
            soundController.playSourceSound(SoundController.SoundSources.Move);
            targetDirection = inputDirection;
            direction = targetDirection;
            LetMoveTowardDirection();
        }


        /// <summary>
        /// void move the player with a direction
        /// </summary>
        /// <param name="direction"></param>
        public void MoveByDirection(string direction)
        {            
            // Game-pad path. It skips CanMove, so a blocked press still plays the move sound.
            if (!game.started || game.completed || game.isPaused) return;

            if (isMoving == true) return;

            // An unrecognised string leaves inputDirection at its previous value, so the last
            // direction is tried again.
            if(direction == "Up")
                inputDirection = Direction.Up;
            else if(direction == "Down")
                inputDirection = Direction.Down;
            else if(direction == "Left")
                inputDirection = Direction.Left;
            else if(direction == "Right")
                inputDirection = Direction.Right;

            // Clears any touch press in progress, so a release after the pad press does not count
            // as a gesture.
            toucheCount = 0;
            hasInput = true;
            LetMoveNow(inputDirection);
            // Blocks touch input in Update until the tween clears this flag. If no cell is free,
            // no tween starts and the flag is not set.
            isControlByGamePad = isMoving;
        }

        void LetMoveTowardDirection () {
			// Any running tween is cancelled first, so two slides never drive the transform at
			// once.
			LeanTween.cancel(this.gameObject);
            TilePos nextCell = FindLastNeighborEmptyCell(targetDirection);

			// A null cell means the first step is blocked; nothing changes and isMoving stays
			// false.
			if (nextCell != null) {
				isMoving = true;
				ChangeDirectionSprite(targetDirection);
				targetX = nextCell.x;
				targetY = nextCell.y;

				// The 0.5 x offset matches LetMoveTo, so the start and end points use the same
				// cell anchor.
				Vector2 targetPoint = mapLoader.GetMap().TiledPositionToWorldPoint(targetX, targetY) + new Vector2(0.5f, 0);
				Vector2 curPoint = mapLoader.GetMap().TiledPositionToWorldPoint(cellX, cellY) + new Vector2(0.5f, 0);
				// Example: a slide covering 4 world units at speed 10 takes 0.4 seconds, so the
				// speed stays constant whatever the slide length.
				float moveTime = Vector2.Distance(curPoint, targetPoint) / speed;
				// cellX/cellY stay on the start cell for the whole slide and jump to the target
				// only here.
				LeanTween.move(this.gameObject, targetPoint, moveTime).setOnComplete(()=> {
					isMoving = false;
					isControlByGamePad = false;
					cellX = targetX;
					cellY = targetY;
					lastZone = 0;
				});
			}
		}


        #region utilities

        /// <summary>
        /// Swaps the sprite on this object's SpriteRenderer; a direction with no match leaves it
        /// unchanged.
        /// </summary>
        void ChangeDirectionSprite(Direction dir)
        {
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();
            if (dir == Direction.Up) {
                renderer.sprite = upSprite;
            } else if (dir == Direction.Down)
            {
                renderer.sprite = downSprite;
            }
            else if (dir == Direction.Left)
            {
                renderer.sprite = leftSprite;
            }
            else if (dir == Direction.Right)
            {
                renderer.sprite = rightSprite;
            }
        }

        /// <summary>
        /// Teleports without animation: the transform goes to the cell's world point shifted 0.5 in
        /// x, and cellX/cellY take the new cell at once.
        /// </summary>
        public void LetMoveTo (int x, int y) {
			Vector2 pos = mapLoader.GetMap().TiledPositionToWorldPoint(x, y);
			transform.position = new Vector3(pos.x + 0.5f, pos.y, 0);
			cellX = x;
			cellY = y;
		}

		// check valid neighbor cell, not being a wall or a thing
		public bool CanMove (Direction dir) {
            // Refuses any move during a slide.
            if (isMoving) return false;
			TilePos nextCell = FindLastNeighborEmptyCell(dir);
			// FindLastNeighborEmptyCell only returns cells whose tile is null, so this is true
			// whenever at least one step in dir is free.
			if(nextCell != null && nextCell.tile == null) {
				return true;
			}
			return false;
		}

        public TilePos FindLastNeighborEmptyCell(Direction direction)
        {
            // Walks from the current cell one neighbor at a time, stopping when GetNeighborCellPos
            // returns null, at a wall tile, or at a blocking gate. Returns the last free cell
            // reached, or null when the first neighbor already stops it. Example: moving right
            // from (2,4) with (3,4) and (4,4) free and a wall at (5,4), it returns (4,4).
            TileLayer walls = mapLoader.GetMap().GetTileLayer("Walls");
            int x = cellX, y = cellY;
            TilePos nextCell = null, outCell = null;

            while (true)
            {
                nextCell = mapLoader.GetMap().GetNeighborCellPos(walls, x, y, direction);
                if (nextCell == null)
                    break;

                if (nextCell.tile != null || !canPassGate(nextCell.x, nextCell.y, direction))
                    break;
                outCell = nextCell;
                x = nextCell.x;
                y = nextCell.y;
            }

            return outCell;
        }

        /// <summary>
        /// A closed gate blocks movement across it: a horizontal gate blocks Up and Down, a
        /// vertical one blocks Left and Right. Open gates, cells with no Gate tile and gate tiles
        /// with no matching Gate all let the player pass.
        /// </summary>
        bool canPassGate(int x, int y, Direction direction) {
            Tile gateTile = mapLoader.GetMap().GetTileLayer("Gate").Tiles[x, y];
            if (gateTile != null) {
                Gate gate = mapLoader.FindGate(gateTile);
                if(gate != null) {
                    if(direction == Direction.Down || direction == Direction.Up) {
                        if(gate.isHorizontal && !gate.isOpenState) {
                            return false;
                        }
                    } else if(direction == Direction.Left || direction == Direction.Right) {
                        if(!gate.isHorizontal && !gate.isOpenState) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

		// find the next empty cell in a direction
		public Vector2 FindLastEmptyCell (Direction direction) {
	        // Scans only the Walls grid, ignoring gates, from the current cell outward until the
	        // first wall or the map edge. Returns the farthest free cell, or (-1,-1) when that is
	        // the current cell. Example: at (5,2) moving Left with x 5, 4 and 3 free and a wall at
	        // x 2, the result is (3,2).
	        TileGrid walls = mapLoader.GetMap().GetTileLayer("Walls").Tiles;
            int w = mapLoader.GetMap().Width;
            int h = mapLoader.GetMap().Height;
	
			int foundX = cellX;
			int foundY = cellY;
			if(direction == Direction.Left) {
				for(int i = cellX; i >= 0; --i) {
					if(walls[i, cellY] == null) {
						foundX = i;
						foundY = cellY;
					} else {
						break;
					}
				}
			} else if(direction == Direction.Down) {
				for(int i = cellY; i >= 0; --i) {
					if(walls[cellX, i] == null) {
                    	foundX = cellX;
						foundY = i;
					} else {
						break;
					}
				}
			} else if(direction == Direction.Right) {
				for(int i = cellX; i < w; ++i) {
					if(walls[i, cellY] == null) {
						foundX = i;
						foundY = cellY;
					} else {
						break;
					}
				}
			} else if(direction == Direction.Up) {
				for(int i = cellY; i < h; ++i) {
					if(walls[cellX, i] == null) {
						foundX = cellX;
						foundY = i;
					} else {
						break;
					}
				}
			}
	
			if(foundX != cellX || foundY != cellY) {
				return new Vector2(foundX, foundY);
			} else {
				return new Vector2(-1, -1);
			}
		}

		#endregion

		#region collision & triggering

		void OnTriggerEnter2D (Collider2D other) {
			// Each branch returns, so one collider triggers at most one effect, tested in this
			// order. Triggers stop once the level is completed, but not while the game is paused.
			if (!game.started || game.completed) return;
            
			Key key = other.gameObject.GetComponent<Key> ();
			if (key != null) {
				soundController.playSourceSound(SoundController.SoundSources.OpenDoor);
				game.HighLightItem(); // fx high light item 
				// hasKey, set just below, is what the Door branch requires.
				targetDoor.LetOpen (); // open the door
				hasKey = true; // we got the key
				Destroy (other.gameObject); // destroy key
                return;
			}

			Potion potion = other.gameObject.GetComponent<Potion> (); 
			if (potion != null) {
				soundController.playSourceSound(SoundController.SoundSources.EatPotion);
				potionNum ++;
				game.HighLightItem(); // fx high light item 
				game.UpdatePotionWithAnimation (potionNum);
				// The shield is only the visible sign; enemies and projectiles check potionNum.
				this.shield.SetActive (true); // active the shield
				Destroy (other.gameObject); // destroy potion
                return;
			}

			Trap trap = other.gameObject.GetComponent<Trap> ();
			if (trap != null) {
				LetDie(); // die
                return;
			}
            // A projectile kills only when there are no potions; with a charge it is ignored and
            // no charge is spent, unlike enemies.
            GunProjectile gunProjectile = other.gameObject.GetComponent<GunProjectile>();
            if (gunProjectile != null)
            {
                // The shield protect from the gun
                if (potionNum == 0)
                    LetDie();
                return;
            }            

			Portal portal = other.gameObject.GetComponent<Portal> (); // triggered a portal
			if (portal != null && !isAtPortal) { 
				int i = portal.zone;
				Portal p = null;
				// Portals pair by zone, 1 with 2 and 3 with 4, and the partner is taken from the
				// map loader's portal list by index.
				if (i == 1) 
					p = mapLoader.listPortal [1];
				else if (i == 2)
					p = mapLoader.listPortal [0];
				else if (i == 3)
					p = mapLoader.listPortal [3];
				else if (i == 4)
					p = mapLoader.listPortal [2];
				
				// Entering zone i sets lastZone to i and jumps to the partner. The partner's
				// trigger then fires with isAtPortal set, so it falls through to RecheckMove
				// instead of teleporting again.
				if (p.zone != lastZone) {
					lastZone = i;
					isAtPortal = true;

					// The slide is stopped and the position jumped; the arrival portal's trigger
					// starts it again with RecheckMove.
					LetStop();
					LetMoveTo (p.cellX, p.cellY);
				}

                return;
			}
			// Reached only while isAtPortal is true, that is, after a teleport.
			if (portal != null) { // arrived at the other portal: slide on from it
				RecheckMove ();
				return;
			}

            // Hit enemies objects. This time every kind of these enemies has their own class
            if (other.gameObject.GetComponent<Pumpkin>() != null || other.gameObject.GetComponent<Pot>() != null ||
                other.gameObject.GetComponent<Ghost>() != null)
            {
                // Each enemy costs one potion and is destroyed; the shield hides once the count
                // reaches zero.
                if (potionNum == 0)
                {
                    LetDie();
                    return;
                }
                else
                {
                    potionNum--;
                    game.UpdatePotions(potionNum);
                    if (potionNum == 0)
                    {
                        this.shield.SetActive(false);
                    }
                    Destroy(other.gameObject);
                    return;
                }
            }


            GateTrigger gateTrigger = other.gameObject.GetComponent<GateTrigger> (); // triggered a gate trigger
			if (gateTrigger != null) {
                // The cell snaps to the trigger's cell, but a running slide keeps going and its
                // completion overwrites cellX/cellY with its own target.
                cellX = gateTrigger.cellX;
                cellY = gateTrigger.cellY;

                gateTrigger.SwitchState ();

				return;
			}

			Candy candy = other.gameObject.GetComponent<Candy> (); // candy
			if (candy != null) {
				soundController.playSourceSound(SoundController.SoundSources.EatCandy);
				candyNum ++;
				game.HighLightItem(); // fx high light item 
				game.UpdateCandies(candyNum);
				Destroy (other.gameObject);
                return;
			}

			Door door = other.gameObject.GetComponent<Door> (); // finish a map by hitting the exit door
			// The door does nothing without the key; pausing the game stops further input in
			// Update.
			if (door != null && hasKey) {
                // finish the game with this map
				soundController.playSourceSound(SoundController.SoundSources.Win);
                game.isPaused = true;
                game.OnCompletedLevel (mapLoader.CurrentMap, candyNum);
				return; 
			}
		}

		void OnTriggerExit2D (Collider2D other) {
			Portal portal = other.gameObject.GetComponent<Portal> (); // triggered a portal
			if (portal != null) { 
				// Only an exit during a slide re-arms teleporting; leaving a portal while standing
				// still keeps isAtPortal set.
				if(isMoving) {
					isAtPortal = false;
					lastZone = 0;
				}
			}
		}

		public void LetDie () {
            // A death restarts the current level through LetFinish(false).
            game.LetFinish (false); // finish game with lose state
		}

        #endregion

        /// <summary>
        /// Re check point when jump by portal
        /// </summary>
        public void RecheckMove()
        {
            // Recomputes the cell from the transform's world position, truncated to int, then
            // slides on in targetDirection from the arrival portal. If that side is blocked, the
            // player stays there.
            LetStop();
            Vector2 index = mapLoader.GetMap().WorldPointToTileIndex(transform.position);
            cellX = (int)index.x;
            cellY = (int)index.y;
            LetMoveTowardDirection();
        }

        /// <summary>
        /// Classifies a stored swipe from its start and end points. Swipes no longer than
        /// Screen.width / tSensitivity are ignored, for example 21.6 pixels on a 1080-pixel-wide
        /// screen with the default 50. A slope steeper than 1 picks a vertical direction and a
        /// flatter one a horizontal direction; a purely vertical swipe has an infinite slope and
        /// counts as steep. An accepted swipe sets toucheCount to -1, and any other outcome resets
        /// it to 0.
        /// </summary>
        private void swipeDirection (out bool hasInput,out Direction inputDirection)
        {
            // defaut direction 
            inputDirection = direction; hasInput = false;

            if (toucheCount != 1)
                return;
            present_Input_X = swipe_Final_X - swipe_Initial_X;
            present_Input_Y = swipe_Final_Y - swipe_Initial_Y;
            angle = present_Input_Y / present_Input_X;
            swipe_Distance = Mathf.Sqrt(Mathf.Pow(swipe_Final_Y - swipe_Initial_Y, 2) + Mathf.Pow(swipe_Final_X - swipe_Initial_X, 2));

            if (swipe_Distance <= Screen.width / tSensitivity)
                return;

            if ((present_Input_X >= 0 || present_Input_X <= 0))
            {
                if (present_Input_Y > 0)
                {
                    if (angle > 1 || angle < -1)
                    {
                        swipeUp = true;
                        inputDirection = Direction.Down;
                        hasInput = true;
                        toucheCount = -1;
                        return;
                    }
                }
            }
            if (present_Input_X > 0)
            {
                if (present_Input_Y >= 0 || present_Input_Y <= 0)
                {
                    if ((angle < 1 && angle >= 0) || (angle > -1 && angle <= 0))
                    {
                        swipeRight = true;
                        inputDirection = Direction.Right;
                        hasInput = true;
                        toucheCount = -1;
                        return;
                    }
                }
            }

            if (present_Input_X < 0)
            {
                if (present_Input_Y >= 0 || present_Input_Y <= 0)
                {
                    if ((angle > -1 && angle <= 0) || (angle >= 0 && angle < 1))
                    {
                        swipeLeft = true;
                        inputDirection = Direction.Left;
                        hasInput = true;
                        toucheCount = -1;
                        return;
                    }
                }
            }

            if ((present_Input_X >= 0 || present_Input_X <= 0))
            {
                if (present_Input_Y < 0)
                {
                    if (angle < -1 || angle > 1)
                    {
                        swipeDown = true;
                        inputDirection = Direction.Up;
                        hasInput = true;
                        toucheCount = -1;
                        return;
                    }
                }
            }
            toucheCount = 0;
        }
	}
}
