/*
 * Provides the base for a window that lays items out on a grid and lets a player move a selection
 * cursor over them. Each Update reads input to change Index, then scrolls the contents so the
 * selected row and column stay on the page, and moves the cursor rectangle toward the selected
 * cell either at once or over 80 ms. Drawing has two stages: CheckRefreshContents paints the
 * cursor, indicator and visible items into the contents render target and the header into its own
 * target, then DrawContents copies the visible slice of each onto the window. Subclasses supply
 * ItemCount and DrawItemOnContents. Refresh clamps Index and re-enables every item, so items must
 * be disabled after it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValsaRel;

namespace PrineFen
{
  abstract class WindowSelectable : Window  // ウィンドウ: 選択ウィンドウクラス
  {
    /// <summary>
    /// rows and columns are the grid capacity used to size the contents render target and
    /// disabledItems; RowCount and ColumnCount shrink them to what ItemCount actually fills.
    /// </summary>
    protected int rows;                    // 行数
    protected int columns;                 // 列数
    protected int rowHeight;               // 行高さ
    protected int columnWidth;             // 列幅
    protected int cursorBottomMargin;      // カーソル下スキマ
    protected int headerHeight;            // ヘッダ高さ

    /// <summary>
    /// Each cell reserves indicatorSize plus cursorLeftMargin pixels on its left for the indicator,
    /// so the cursor rectangle starts at that offset inside the cell.
    /// </summary>
    protected int indicatorSize = 32;      // インジケータサイズ
    protected int cursorLeftMargin = 1;    // カーソル左スキマ
    /// <summary>
    /// A value of -1 means nothing is selected; input, scrolling, cursor movement and indicator
    /// drawing all skip when the index is negative.
    /// </summary>
    private int index;                     // インデックス

    /// <summary>
    /// Kept in contents-render-target coordinates, not screen coordinates; it is moved each Update
    /// by UpdateContentsOffsetAndCursor.
    /// </summary>
    protected Rectangle cursor;            // カーソル矩形
    private Vector2 cursorOldPosition;     // カーソル旧位置ベクトル
    /// <summary>
    /// Milliseconds for the cursor to travel from cursorOldPosition to the selected cell in
    /// non-Fast mode.
    /// </summary>
    private int cursorMovementTime = 80;   // カーソル移動時間
    /// <summary>
    /// Runs from 0 to 1. CheckRefreshContents waits for 1 before an inactive window stops
    /// redrawing.
    /// </summary>
    private float cursorMovementProgress;  // カーソル移動進捗度
    public CursorUpdateMode cursorUpdateMode;  // カーソル更新モード
    protected bool hideCursor;             // フラグ：カーソルを非表示
    protected bool hideSelectionWhenNotActive;  // 不活発時選択を非表示
    private bool hideIndicatorWhenNotActive;    // 不活発時インジケータを非表示

    private Animation indicatorAnimation;            // インジケータアニメーション
    private Animation indicatorInactiveAnimation;    // インジケータ不活発時アニメーション

    public bool Active;                    // フラグ: 活発
    public bool DisabledInput;             // フラグ: 入力禁止

    /// <summary>
    /// Indexed by item number, sized rows * columns, and replaced with an all-enabled array by
    /// Refresh.
    /// </summary>
    protected bool[] disabledItems;        // 使用禁止アイテム配列

    protected RenderTarget2D headerContents;   // コンテンツレンダーターゲット：ヘッダ
    /// <summary>
    /// Set by RefreshHeader and the constructor, cleared by the base DrawOnHeaderContents, so the
    /// header target is repainted only on request.
    /// </summary>
    protected bool refreshHeaderFlag;          // フラグ: ヘッダを再描写

    // アイテム数
    protected abstract int ItemCount();
    // コンテンツの上にアイテムを描写
    protected abstract void DrawItemOnContents(SpriteBatch spriteBatch, int i);

    public int Index                       // インデックス[get]
    {
      get { return index; }
      // The cursor sound plays only when the value changes on an active window. SetCursorPosition
      // runs even for an unchanged value, which restarts the cursor slide from wherever the cursor
      // currently is.
      set
      {
        if (index != value)
        {
          if (Active)
          {
            SoundEffect defaultCursorSE = Game.Content.Load<SoundEffect>(
                "Resources/Sounds/Cursor");
            defaultCursorSE.Play();
          }
          index = value;
        }
        SetCursorPosition(value);
      }
    }
    public int RowCount                    // 行数
    {
      // Rows actually used by the items, capped at rows and at least 1. Example: rows 5, columns
      // 3, 7 items gives 1 + 6 / 3 = 3 rows. With 0 items, (0 - 1) / 3 truncates to 0, so the
      // result is 1.
      get { return Math.Max(Math.Min(rows,
          1 + (ItemCount() - 1) / columns), 1); }
    }
    public int ColumnCount                 // 列数
    {
      // Columns actually used: 3 columns with 2 items gives 2. The result is never below 1, so the
      // divisions and modulos by ColumnCount in input handling cannot divide by zero.
      get { return Math.Max(Math.Min(columns, ItemCount()), 1); }
    }
    public int TopRow                      // 最初行
    {
      // Computed from the scroll target newContentsOffset, not the animated contentsOffset, so it
      // changes as soon as a scroll is requested.
      get { return newContentsOffset.Y / rowHeight; }
    }
    public int BottomRow                   // 前部行
    {
      // One past the last visible row, capped by RowCount: TopRow 8, PageRowMax 5 and RowCount 10
      // give 10.
      get { return Math.Min(TopRow + PageRowMax, RowCount); }
    }
    public int LeftColumn                  // 初行列
    {
      get { return newContentsOffset.X / columnWidth; }
    }
    public int RightColumn                 // 終列
    {
      get { return Math.Min(LeftColumn + PageColumnMax, ColumnCount); }
    }
    protected int PageRowMax               // [get]ページ最大行
    {
        // Rows that fit below the header: innerHeight 200, headerHeight 40 and rowHeight 32 give
        // 160 / 32 = 5, with the remainder dropped.
        get { return (innerHeight - headerHeight) / rowHeight; }
    }
    public int PageColumnMax               // [get]ページ最大列
    {
      get { return innerWidth / columnWidth; }
    }
    public int PageItemMax                 // [get]ページ最大アイテム
    {
      get { return PageRowMax * PageColumnMax; }
    }
    public bool CurrentItemEnabled         // [get]現在使用可能論理値
    {
      // False when nothing is selected, so callers can test this alone before acting on a choice.
      get { return Index >= 0 && IsItemEnabled(Index); }
    }
    // 初期化
    public WindowSelectable(Game game, int x, int y, int width, int height,
        int columnWidth, int rowHeight, int columns, int rows, int headerHeight) :
        base(game, x, y, width, height)
    {
      this.rowHeight = rowHeight;
      this.columnWidth = columnWidth;
      this.rows = rows;
      this.columns = columns;
      this.headerHeight = headerHeight;
      // Index is set before the render targets are replaced; Active is still false at this point,
      // so no cursor sound plays.
      disabledItems = new bool[rows * columns];
      Index = 0;
      cursor.X = indicatorSize;
      cursor.Y = 0;
      // A zero or negative dimension in any of the four factors leaves the window without a
      // contents target and turns off its refresh, which DrawContents and DrawMoreIndicators check
      // for.
      if (columns * columnWidth * rows * rowHeight <= 0)
      {
        contents.Dispose(); contents = null;
        refreshContentsFlag = false;
      }
      else
      {
        contents.Dispose();
        // The base window's contents target is discarded and rebuilt to the full grid size,
        // columns * columnWidth by rows * rowHeight, which can exceed the visible area;
        // DrawContents shows only a page of it.
        contents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice,
                columns * columnWidth, rows * rowHeight);
      }
      if (this.headerHeight <= 0)
      {
        headerContents = null; refreshHeaderFlag = false;
      }
      else
      {
        headerContents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice,
                innerWidth, headerHeight);
        refreshHeaderFlag = true;
      }
    }
    // Interface IGameComponent
    public override void Initialize()
    {
      base.Initialize();
      // Both indicator animations are loaded here, so Update and drawing depend on Initialize
      // having run first.
      indicatorAnimation = new Animation(Game, Game.Content.Load<AnimationData>(
                "XML/Animations/Cursor"));
      indicatorAnimation.Initialize();
      indicatorInactiveAnimation = new Animation(Game, Game.Content.Load<AnimationData>(
                "XML/Animations/CursorInactive"));
      indicatorInactiveAnimation.Initialize();
    }
    // レンダーターゲット作成
    protected void NewRenderTarget()
    {
      if (columns * columnWidth * rows * rowHeight > 0)
      {
        if (contents != null)
        {
          // The target is rebuilt only when the grid size changed, so calling this after changing
          // rows, columns, rowHeight or columnWidth is cheap when nothing differs.
          if (contents.Height != rows * rowHeight || contents.Width != columns * columnWidth)
          {
            // コンテンツを破棄して作成
            contents.Dispose();
            contents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice,
                    columns * columnWidth, rows * rowHeight);
          }
        }
        else
        {
          // コンテンツを破棄して作成でも良い
          contents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice,
                    columns * columnWidth, rows * rowHeight);
        }
          // After a resize, the view is pulled back while rows are free below the last page. With
          // RowCount 10, PageRowMax 5 and TopRow 8, BottomRow stays at 10 while TopRow drops 8, 7,
          // 6, 5, and the loop stops at 5 when the page is full. Rows jump immediately; columns
          // only set a scroll target, which still lowers LeftColumn each pass.
          while (TopRow > 0 && BottomRow < TopRow + PageRowMax)
          {
            SetContentsTopRowNow(TopRow - 1);
          }
          while (LeftColumn > 0 && RightColumn < LeftColumn + PageColumnMax)
          {
            SetContentsLeftColumn(LeftColumn - 1);
          }
      }
      else if (contents != null)
      {
        contents.Dispose();
        contents = null;
      }
    }
    // ヘッダレンダーターゲット作成
    protected void NewHeaderRenderTarget()
    {
      if (headerHeight > 0)
      {
        if (headerContents != null) headerContents.Dispose();
        // Unlike the contents target, the header target is always replaced, because its width
        // follows innerWidth.
        headerContents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice,
                    innerWidth, headerHeight);
      }
      else
      {
        if (headerContents != null)
        {
          headerContents.Dispose();
          headerContents = null;
        }
      }
    }
    // カーソル状態のセット
    public virtual void SetCursorPosition(int index)
    {
      // Records where the cursor currently is as the start of the slide. The destination is
      // computed every frame from Index, not from the parameter. With no selection (-1) the
      // progress is set to finished, so no slide happens.
      cursorOldPosition.X = cursor.X;
      cursorOldPosition.Y = cursor.Y;
      if (Index == -1)
      {
        cursorMovementProgress = 1.0f;
      }
      else
      {
        cursorMovementProgress = 0.0f;
      }
    }
    // アイテム禁止
    public void DisableItem(int i)
    {
      // No bounds handling: i must lie within 0 to rows * columns - 1. Refresh re-enables
      // everything.
      disabledItems[i] = true;
    }
    // アイテム許可
    public void EnableItem(int i)
    {
      disabledItems[i] = false;
    }
    // アイテム使用可能な場合は真を返す
    protected bool IsItemEnabled(int i)
    {
      return !disabledItems[i];
    }
    // Interface IUpdateable
    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
      // Input runs before the offset and cursor update, so a move made this frame is scrolled into
      // view in the same Update.
      UpdateInput();
      UpdateContentsOffsetAndCursor(gameTime);
    }
    // 入力のアップデート
    protected virtual void UpdateInput()
    {
      if (Active && !DisabledInput && ItemCount() > 0 && Index >= 0)
      {
        // Only a sound plays here. Acting on the choice is left to subclasses overriding
        // UpdateInput, and a disabled item plays no sound.
        if (Input.Repeat(Command.A, playerIndex) && IsItemEnabled(Index))
        {
          SoundEffect defaultSelectSE = Game.Content.Load<SoundEffect>(
              "Resources/Sounds/Select");
          defaultSelectSE.Play();
        }
        if (Input.Repeat(Command.Down, playerIndex))
        {
          // A fresh press wraps and a held repeat does not. With ColumnCount 3 and 8 items: Index
          // 4 goes to 7. Index 5 cannot drop a full row, so it moves to the start of the next row,
          // 6. Index 7 is on the last row, so a fresh press wraps to column 7 % 3 = 1 of the top
          // row.
          if (Input.Trigger(Command.Down, playerIndex))
          {
            if (Index + ColumnCount < ItemCount()) Index += ColumnCount;
            else if (Index / ColumnCount < RowCount - 1)
              Index = (Index / ColumnCount + 1) * ColumnCount;
            else Index %= ColumnCount;
          }
          else
          {
            if (Index + ColumnCount < ItemCount()) Index += ColumnCount;
            else if (Index / ColumnCount < RowCount - 1)
              Index = (Index / ColumnCount + 1) * ColumnCount;
          }
        }
        if (Input.Repeat(Command.Right, playerIndex))
        {
          if (Input.Trigger(Command.Right, playerIndex))
          {
            // A fresh press steps right within the row, and from the last column or the last item
            // it returns to the first column of the same row. A repeat only steps right and stops
            // at the row end.
            if (Index < ItemCount() - 1)
            {
              if (Index % ColumnCount < ColumnCount - 1) Index += 1;
              else Index -= Index % ColumnCount;
            }
            else Index -= Index % ColumnCount;
          }
          else
          {
            if (Index < ItemCount() - 1 && Index % ColumnCount < ColumnCount - 1) Index += 1;
          }
        }
        // 左を押した場合
        if (Input.Repeat(Command.Left, playerIndex))
        {
          if (Input.Trigger(Command.Left, playerIndex))
          {
            // At the first column, a fresh press walks right to the row's last column, or to the
            // last item if the row is short: with ColumnCount 3 and 5 items, Index 3 goes to 4.
            // Index 0 goes to min(2, 4) = 2. A repeat stops at column 0.
            if (Index > 0)
            {
              if (Index % ColumnCount == 0)
              {
                while (Index + 1 < ItemCount() && Index % ColumnCount != ColumnCount - 1) Index += 1;
              }
              else Index -= 1;
            }
            else Index = Math.Min(ColumnCount - 1, ItemCount() - 1);
          }
          else
          {
            if (Index > 0 && Index % ColumnCount > 0) Index -= 1;
          }
        }
        // 上を押した場合
        if (Input.Repeat(Command.Up, playerIndex))
        {
          if (Input.Trigger(Command.Up, playerIndex))
          {
            // On the top row, a fresh press walks down the same column to its lowest item: with
            // ColumnCount 3 and 8 items, Index 1 goes 1, 4, 7 and stops because 10 is not below 8.
            if (Index / ColumnCount > 0) Index -= ColumnCount;
            else
            {
              int i = Index;
              while (i + ColumnCount < ItemCount()) i += ColumnCount;
              Index = i;
            }
          }
          else
          {
            if (Index / ColumnCount > 0) Index -= ColumnCount;
          }
        }
        // ページ送り: Xと上
        if (Input.Pressed(Command.X, playerIndex) && Input.Repeat(Command.Up, playerIndex) &&
            TopRow + PageRowMax - 1 < RowCount - 1)
        {
          Index = Math.Min(Index + PageItemMax, ItemCount() - 1);
          SetContentsTopRow(TopRow + PageRowMax);
        }
        // ページ戻し: Xと下
        if (Input.Pressed(Command.X, playerIndex) && Input.Repeat(Command.Down, playerIndex) &&
            TopRow > 0)
        {
          Index = Math.Max(Index - PageItemMax, 0);
          SetContentsTopRow(TopRow - PageRowMax);
        }
      }
    }
    // コンテンツオフセットとカーソルのアップデート
    private void UpdateContentsOffsetAndCursor(GameTime gameTime)
    {
      // Reads the private field, so no sound or SetCursorPosition side effects happen here.
      if (index < 0) return;
      int row = index / ColumnCount;
      if (row < TopRow) SetContentsTopRow(row);
      // Scrolls just far enough to show the row: with PageRowMax 5, TopRow 0 and row 6, the new
      // top row is 6 - 4 = 2, showing rows 2 to 6. Columns below follow the same rule.
      if (row > TopRow + PageRowMax - 1) SetContentsTopRow(row - (PageRowMax - 1));
      int col = index % ColumnCount;
      if (col < LeftColumn) SetContentsLeftColumn(col);
      if (col > LeftColumn + (PageColumnMax - 1)) SetContentsLeftColumn(col - (PageColumnMax - 1));
      // Default sizes: with columnWidth 128, the cursor is 128 - 1 - 32 = 95 wide, and destX skips
      // the indicator area of the cell.
      int cursorWidth = columnWidth - cursorLeftMargin - indicatorSize;
      int cursorHeight = rowHeight - cursorBottomMargin;
      int destX = (index % ColumnCount) * columnWidth + indicatorSize + cursorLeftMargin;
      int destY = (index / ColumnCount) * rowHeight;
      if (cursorUpdateMode == CursorUpdateMode.Fast)
      {
        cursor.X = destX;
        cursor.Y = destY;
      }
      else
      {
        Vector2 newCursorPosition;
        newCursorPosition.X = destX;
        newCursorPosition.Y = destY;
        float ms = (float)(gameTime.ElapsedGameTime.TotalMilliseconds);
        // Progress advances by elapsed time over cursorMovementTime: a 16 ms frame adds 16 / 80 =
        // 0.2, so the slide takes five such frames, and the value is clamped at 1.
        cursorMovementProgress = Math.Min(cursorMovementProgress + ms / cursorMovementTime, 1.0f);
        if (cursorMovementProgress == 1.0f)
        {
          cursor.X = (int)newCursorPosition.X;
          cursor.Y = (int)newCursorPosition.Y;
        }
        // Linear interpolation from the recorded start to the destination; at progress 1 this
        // lands exactly on destX, destY.
        cursor.X = (int)(cursorOldPosition.X + (newCursorPosition.X - cursorOldPosition.X) *
            cursorMovementProgress);
        cursor.Y = (int)(cursorOldPosition.Y + (newCursorPosition.Y - cursorOldPosition.Y) *
            cursorMovementProgress);
      }
      cursor.Width = cursorWidth;
      cursor.Height = cursorHeight;
    }
    // コンテンツオフセットをセット
    public void SetContentsTopRow(int row)
    {
      // Clamped to the range 0 to RowCount - 1. The scroll starts from the current animated
      // offset, so a new request mid-scroll continues smoothly rather than jumping.
      if (row < 0) row = 0;
      if (row > RowCount - 1) row = RowCount - 1;
      oldContentsOffset.Y = contentsOffset.Y;
      newContentsOffset.Y = row * rowHeight;
      contentsMovementProgress = 0.0f;
    }
    // コンテンツオフセット（有効直ちに）をセット
    public void SetContentsTopRowNow(int row)
    {
        SetContentsTopRow(row);
        // Copies the target into the live offset and marks the scroll finished, so the view jumps
        // with no animation.
        contentsOffset.Y = newContentsOffset.Y;
        contentsMovementProgress = 1.0f;
    }
    // コンテンツオフセットをセット
    public void SetContentsLeftColumn(int column)
    {
      if (column < 0) column = 0;
      if (column > ColumnCount - 1) column = ColumnCount - 1;
      oldContentsOffset.X = contentsOffset.X;
      newContentsOffset.X = column * columnWidth;
      contentsMovementProgress = 0.0f;
    }
    // コンテンツのリフレッシュ・チェック
    protected override void CheckRefreshContents(GameTime gameTime)
    {
      // The contents are repainted from scratch on every call while the flag is set.
      if (refreshContentsFlag && contents != null)
      {
        Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(contents);
        Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
        spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
        DrawOnContents(spriteBatch, gameTime);
        spriteBatch.End();
        Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
      }
      // The flag stays set for an active window or while the cursor or scroll is still moving, so
      // such a window is redrawn every frame. An idle, inactive window stops after one final
      // redraw.
      if (!Active && cursorMovementProgress == 1.0f && contentsMovementProgress == 1.0f)
      {
        refreshContentsFlag = false;
      }
      else
      {
        refreshContentsFlag = true;
      }

      if ((headerContents != null) && refreshHeaderFlag)
      {
        Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(headerContents);
        Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
        spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
        // Overrides that paint the header need to call this base method or clear refreshHeaderFlag
        // themselves; otherwise the header is repainted every frame.
        DrawOnHeaderContents(spriteBatch);
        spriteBatch.End();
        Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
      }
    }
    // コンテンツの上に描写
    protected virtual void DrawOnHeaderContents(SpriteBatch spriteBatch)
    {
      refreshHeaderFlag = false;  // 描写したから、フラグを初期へ。
    }
    // コンテンツの上に描写
    protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
    {
      DrawCursorOnContents(spriteBatch);
      DrawIndicatorOnContents(spriteBatch, gameTime);
      // Items are placed by the grid capacity columns, not ColumnCount. Only cells overlapping the
      // visible window at the current contentsOffset are passed to DrawItemOnContents.
      for (int i = 0; i < ItemCount(); i++)
      {
        int x = i % columns * columnWidth;
        int y = i / columns * rowHeight;
        Rectangle rect = new Rectangle(x, y, columnWidth, rowHeight);
        Rectangle innerRect = new Rectangle(contentsOffset.X, contentsOffset.Y,
            innerWidth, innerHeight);
        if (!Rectangle.Intersect(innerRect, rect).IsEmpty) DrawItemOnContents(spriteBatch, i);
      }
    }
    // コンテンツの上にカーソルを描写
    protected virtual void DrawCursorOnContents(SpriteBatch spriteBatch)
    {
      // A transition value of 1 gives zero alpha in DrawContents, so drawing is skipped entirely.
      if (visibilityTransition.Value == 1.0f) return;
      if (!hideCursor && Index > -1)
      {
        if (Active)
        {
          // The cursor is drawn as nine windowskin pieces: fixed corners, stretched edges and a
          // stretched centre. Edge sizes are limited to a third of the cursor: a 95 by 32 cursor
          // gets 10-pixel top and bottom strips with a 12-pixel middle, and 31-pixel side pieces
          // around a 33-pixel centre.
          int vedgeHeight = Math.Min(cursor.Height / 3, 16);
          int centerHeight = cursor.Height - 2 * vedgeHeight;
          int hedgeWidth = Math.Min(cursor.Width / 3, 48);
          int centerWidth = cursor.Width - 2 * hedgeWidth;
          Rectangle destRect = new Rectangle(cursor.X, cursor.Y, hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, destRect, new Rectangle(288, 192, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          Rectangle r = new Rectangle(cursor.X + hedgeWidth + centerWidth,
              cursor.Y, hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, r, new Rectangle(384, 192, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          Rectangle r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y,
              cursor.Width - 2 * hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, r2, new Rectangle(336, 192, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          destRect = new Rectangle(cursor.X, cursor.Y + vedgeHeight, hedgeWidth, centerHeight);
          spriteBatch.Draw(windowskin, destRect, new Rectangle(288, 208, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          r = new Rectangle(cursor.X + hedgeWidth + centerWidth, cursor.Y + vedgeHeight,
              hedgeWidth, centerHeight);
          spriteBatch.Draw(windowskin, r, new Rectangle(384, 208, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y + vedgeHeight,
              cursor.Width - 2 * hedgeWidth, centerHeight);
          spriteBatch.Draw(windowskin, r2, new Rectangle(336, 208, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          destRect = new Rectangle(cursor.X, cursor.Y + vedgeHeight + centerHeight,
              hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, destRect, new Rectangle(288, 224, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          r = new Rectangle(cursor.X + hedgeWidth + centerWidth, 
              cursor.Y + vedgeHeight + centerHeight, hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, r, new Rectangle(384, 224, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y + vedgeHeight + centerHeight,
              cursor.Width - 2 * hedgeWidth, vedgeHeight);
          spriteBatch.Draw(windowskin, r2, new Rectangle(336, 224, 48, 16),
              Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
        }
        else
        {
          // An inactive window uses the same nine-piece layout with a different region of the
          // windowskin, unless HideSelectionWhenNotActive was called.
          if (!hideSelectionWhenNotActive)
          {
            int vedgeHeight = Math.Min(cursor.Height / 3, 16);
            int centerHeight = cursor.Height - 2 * vedgeHeight;
            int hedgeWidth = Math.Min(cursor.Width / 3, 48);
            int centerWidth = cursor.Width - 2 * hedgeWidth;
            Rectangle destRect = new Rectangle(cursor.X, cursor.Y, hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, destRect, new Rectangle(48, 96, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            Rectangle r = new Rectangle(cursor.X + hedgeWidth + centerWidth,
                cursor.Y, hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, r, new Rectangle(144, 96, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            Rectangle r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y,
                cursor.Width - 2 * hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, r2, new Rectangle(96, 96, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            destRect = new Rectangle(cursor.X, cursor.Y + vedgeHeight, hedgeWidth, centerHeight);
            spriteBatch.Draw(windowskin, destRect, new Rectangle(48, 112, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            r = new Rectangle(cursor.X + hedgeWidth + centerWidth, cursor.Y + vedgeHeight,
                hedgeWidth, centerHeight);
            spriteBatch.Draw(windowskin, r, new Rectangle(144, 112, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y + vedgeHeight,
                cursor.Width - 2 * hedgeWidth, centerHeight);
            spriteBatch.Draw(windowskin, r2, new Rectangle(96, 112, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            destRect = new Rectangle(cursor.X, cursor.Y + vedgeHeight + centerHeight,
                hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, destRect, new Rectangle(48, 128, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            r = new Rectangle(cursor.X + hedgeWidth + centerWidth,
                cursor.Y + vedgeHeight + centerHeight, hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, r, new Rectangle(144, 128, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
            r2 = new Rectangle(cursor.X + destRect.Width, cursor.Y + vedgeHeight + centerHeight,
                cursor.Width - 2 * hedgeWidth, vedgeHeight);
            spriteBatch.Draw(windowskin, r2, new Rectangle(96, 128, 48, 16),
                Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.000001f);
          }
        }
      }
    }
    // コンテンツインジケータの上に描写
    protected virtual void DrawIndicatorOnContents(SpriteBatch spriteBatch, GameTime gameTime)
    {
      if (visibilityTransition.Value == 1.0f || Index < 0) return;
      // The indicator square sits in the space reserved left of the cursor and is centred
      // vertically on it.
      Rectangle r = new Rectangle(cursor.X - indicatorSize - cursorLeftMargin,
          cursor.Y + (cursor.Height - cursorBottomMargin - indicatorSize) / 2, indicatorSize, indicatorSize);
      float s = (float)indicatorAnimation.Width / (float)(indicatorSize);
      indicatorAnimation.UpdateScreenProperties(r.X, r.Y, 3, 0, s);
      indicatorInactiveAnimation.UpdateScreenProperties(r.X, r.Y, 3, 0, s);
      // Both animations are advanced every frame, even though only one is drawn, so switching
      // Active does not restart either one.
      indicatorAnimation.Update(gameTime);
      indicatorInactiveAnimation.Update(gameTime);
      if (Active)
      {
        indicatorAnimation.Draw(spriteBatch);
      }
      else
      {
        if (!hideIndicatorWhenNotActive) indicatorInactiveAnimation.Draw(spriteBatch);
      }
    }
    // リフレッシュ
    public override void Refresh()
    {
      base.Refresh();
      RefreshHeader();
      // Clamps Index to the last item. With no items this yields -1, and the next line restores 0
      // once items exist again.
      if (Index >= ItemCount()) Index = ItemCount() - 1;
      if (Index == -1 && ItemCount() > 0) Index = 0;
      // Every item becomes enabled again here, so DisableItem calls must come after Refresh.
      if (rows * columns > 0) disabledItems = new bool[rows * columns];
    }
    // ヘッダをリフレッシュ
    protected void RefreshHeader()
    {
      refreshHeaderFlag = true;
    }
    // コンテンツを描写
    protected override void DrawContents(SpriteBatch spriteBatch)
    {
      if (contents != null)
      {          
          // When the render target has lost its pixels, the window refreshes and skips drawing for
          // this frame, so the content is rebuilt before it is shown again.
          if (contents.IsContentLost)
          {
              Refresh(); RefreshHeader();
              return;
          }
        // Copies only one page, starting at the animated offset, into the area under the header;
        // the height is capped by the target height so a short list is not stretched.
        Rectangle r = new Rectangle(contentsOffset.X, contentsOffset.Y,
            innerWidth, Math.Min(innerHeight - headerHeight, contents.Height));

        Rectangle destr = new Rectangle(position.X + hBorderSize, position.Y + vBorderSize + headerHeight,
            innerWidth, Math.Min(innerHeight - headerHeight, r.Height));
        Color c = Color.White;
        // Alpha fades with the visibility transition: 0 gives full contentsOpacity and 1 gives 0.
        c.A = (byte)((1.0f - visibilityTransition.Value) * contentsOpacity);
        spriteBatch.Draw(contents, destr, r, c, 0f, Vector2.Zero, SpriteEffects.None, z +0.000002f);
      }

      if (headerContents != null)
      {
        Rectangle r = new Rectangle(0, 0, headerContents.Width, headerContents.Height);
        Rectangle destr = new Rectangle(position.X + hBorderSize, position.Y + vBorderSize,
          headerContents.Width, headerContents.Height);
        Color c = Color.White;
        c.A = (byte)((1.0f - visibilityTransition.Value) * contentsOpacity);
        spriteBatch.Draw(headerContents, destr, r, c, 0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
      }
    }
    // さらにインジケータ描写
    protected override void DrawMoreIndicators(SpriteBatch spriteBatch)
    {
        if (contents == null) { return; }
      // The sign of oscillator chooses between two frames in the windowskin, so the scroll arrows
      // alternate between them.
      int c1 = (oscillator > 0) ? 4 : 5;
      int c2 = (oscillator > 0) ? 4 : 6;
      Color c = Color.White;
      c.A = (byte)((1.0f - visibilityTransition.Value) * indicatorsOpacity);
      // Each arrow appears only when contents extend past the visible page on that side. The up
      // arrow sits just below the header and the down arrow at the window's bottom edge.
      if (contentsOffset.X > 0)
      {
        Rectangle destLeftRect = new Rectangle(position.X, position.Y + height / 2 - 12, 24, 24);
        Rectangle sourceLeftRect = new Rectangle(c2 * 48, 288, 48, 48);
        spriteBatch.Draw(windowskin, destLeftRect, sourceLeftRect, c, 0f, Vector2.Zero,
            SpriteEffects.None, z + 0.000003f);
      }
      if (contents.Width - contentsOffset.X > innerWidth)
      {
        Rectangle destRightRect = new Rectangle(position.X + width - 24,
            position.Y + height / 2 - 12, 24, 24);
        Rectangle sourceRightRect = new Rectangle((c2 + 1) * 48, 288, 48, 48);
        spriteBatch.Draw(windowskin, destRightRect, sourceRightRect, c, 0f, Vector2.Zero,
            SpriteEffects.None, z + 0.000003f);
      }
      if (contentsOffset.Y > 0)
      {
        Rectangle destUpRect = new Rectangle(position.X + width / 2 - 12,
            position.Y + headerHeight, 24, 24);
        Rectangle sourceUpRect = new Rectangle(c1 * 48, 192, 48, 48);
        spriteBatch.Draw(windowskin, destUpRect, sourceUpRect, c, 0f, Vector2.Zero,
            SpriteEffects.None, z + 0.000003f);
      }
      if (contents.Height - contentsOffset.Y > innerHeight - headerHeight)
      {
        Rectangle destDownRect = new Rectangle(position.X + width / 2 - 12,
            position.Y + height - 24, 24, 24);
        Rectangle sourceDownRect = new Rectangle(c1 * 48, 240, 48, 48);
        spriteBatch.Draw(windowskin, destDownRect, sourceDownRect, c, 0f, Vector2.Zero,
            SpriteEffects.None, z + 0.000003f);
      }
    }
    // 不活発時選択を非表示に設定
    public void HideSelectionWhenNotActive()
    {
      hideSelectionWhenNotActive = true;
    }
    // 不活発時インジケータを非表示に設定
    public void HideIndicatorWhenNotActive()
    {
      hideIndicatorWhenNotActive = true;
    }
    // 不活発時カーソルを表示に設定
    public void ShowCursorWhenNotActive()
    {
      // This is the counterpart of HideSelectionWhenNotActive and clears the same flag.
      hideSelectionWhenNotActive = false;
    }
    // 不活発時インジケータを表示に設定
    public void ShowIndicatorWhenNotActive()
    {
      hideIndicatorWhenNotActive = false;
    }
    // カーソルを非表示に設定
    public void HideCursor()
    {
      hideCursor = true;
    }
    // Method IDisposable.Dispose
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // Only the header target is disposed here; the contents target is not touched in this
      // method.
      if (disposing && headerContents != null) headerContents.Dispose();
    }
  }
}
