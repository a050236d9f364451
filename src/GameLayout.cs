/*
 * Holds shared layout values in world units, with the screen rect centred on the origin. Setup
 * fills in the screen-dependent fields and then calls SetupNextGame for the call-to-action and ad
 * positions. BoardCenter, BoardSize and the next-game heights are read here but not assigned in
 * this class, so they need values before Setup runs. Bone sizes are expressed relative to the
 * board scale, so BoneViewWidth is the width of a bone drawn at Board scale.
 */
using UnityEngine;

/// <summary>
/// Contains all game layout configuration.
/// </summary>
public static class GameLayout  {

	// for both board and hand
	public struct BoneViewScale {
		/// <summary>
		/// These factors are passed to ScaledBoneWidth and act relative to Board, so passing Board
		/// returns BoneViewWidth unchanged.
		/// </summary>
		public static float Selected 	= 1.1f;
		public static float GoodGuyHand	= 0.7f;
		public static float BadGuyHand 	= 0.6f;
		public static float Boneyard	= 0.64f;
		public static float Board 		= .74f;
	}
	
	public static float BoneViewWidth;					// called in setup 
	
	public static float BoardBonesMargin				= 20f;	
	
	public static float GameMenuButtonWidth				= 34f;
	public static float GameMenuButtonDistanceFromRight = 30f; 
	
	public static float ScaledBoneWidth (float scaleMode)
	{
		
		// Dividing by the board scale makes widths relative to a board bone. With BoneViewWidth 37
		// and GoodGuyHand 0.7, the result is 37 * (0.7 / 0.74) = 35.
		return BoneViewWidth * (scaleMode /GameLayout.BoneViewScale.Board);
	}

	public static Vector2 ScaledBoneSize (float scaleMode)
	{
		float width = ScaledBoneWidth (scaleMode);
		// Bones are twice as tall as they are wide, so a width of 35 gives a 35 by 70 size.
		return new Vector2 (width, width * 2f);
	}
	
	public static float NextGameCTAHeight;
	public static float NextGameAdHeight;						// pixels
	public static float ScoreWidth;
	public static float PlayerHandBGHeight;
	
	public static Vector2 BoardCenter;
	public static Vector2 BoardSize;
	public static Rect BoardRect;
	public static Rect BoardBonesRect;
	public static float BoardMinZoom;
	public static float BoardMaxZoom;
	
	public static Vector3 DefaultBonePos;
	
	public static float GoodGuyHandWidth;
	public static float GoodGuyHandHeight;
	public static float GoodGuyDeckXStart;
	public static float GoodGuyDeckXSpacing;
	public static float GoodGuyDeckY;
	
	public static float BoneyardWidth						= 276;
	public static float BoneyardHeight						= 190;
	public static float BoneyardBoneViewSpacing;
	public static float BoneyardBoneViewStartX;
	public static float BoneyardBoneViewStartY;
	
	public static Vector3 BoneyardVisiblePos;
	public static Vector3 BoneyardHiddenPos;
	public static Rect BoneyardRect;
	
	public static float BoardCountWidth						= 40f;
	
	public static float BoardCountPvcX;
	public static float BoardCountPvpX;
	
	public static float ScoreTextPvcFivesX;
	public static float ScoreTextPvcNonFivesX;
	public static float ScoreTextPvpFivesX;
	public static float ScoreTextPvpNonFivesX;
	
	public static Color PlayerNameColor						= new Color(255/255f, 255f/255f, 255f/255f);
	public static Color PlayerNameHighlightedColor			= new Color(255/255f, 204/255f, 0/255f);
	
	public static Vector3 NewGameCTAVisiblePos;
	public static Vector3 NewGameCTAHiddenPos;
	public static Vector3 NextGameCTAVisiblePos;
	public static Vector3 NextGameCTAHiddenPos;
	
	public static Vector3 NextGameAdVisiblePos;
	public static Vector3 NextGameAdHiddenPos;
	
	public static float PlayOrReturnToHandThreshold;
	
	/// <summary>
	/// Called on game start to calculate pixel positions and sizes based 
	/// on device's screen dimensions.
	/// </summary>
	public static void Setup ()
	{		
		Rect screenRect					= GetScreenRect ();

		// ***************************************
		// hand bones
		BoneViewWidth 					= 37f;
		
		DefaultBonePos 					= new Vector3(ScreenManager.instance.screenSize.x, 0, 0);
		
		// ***************************************
		// Good Guy's hand
		GoodGuyHandWidth 				= screenRect.width;
		GoodGuyHandHeight				= 80;
		// The first hand slot's centre sits half a bone plus a 3-unit gap in from the left edge.
		// Each later slot is one bone width plus 3 further along, so slots are 38 apart at the
		// default hand scale.
		GoodGuyDeckXStart 				= screenRect.xMin + (ScaledBoneWidth(GameLayout.BoneViewScale.GoodGuyHand) / 2) + 3;
		GoodGuyDeckXSpacing 			= ScaledBoneWidth (GameLayout.BoneViewScale.GoodGuyHand) + 3;
		GoodGuyDeckY 					= 0;
		// Sets the threshold 1.3 hand-bone widths above the deck row, which is 45.5 units with the
		// default width.
		PlayOrReturnToHandThreshold		= GoodGuyDeckY + (ScaledBoneWidth(GameLayout.BoneViewScale.GoodGuyHand) * 1.3f);

		// ***************************************
		// boneyard
		BoneyardBoneViewSpacing 		= 5;
		BoneyardBoneViewStartX			= -122;
		BoneyardBoneViewStartY			= -75;
		
		// The screen rect spans -width/2 to width/2, so x = screen width puts the hidden
		// boneyard's centre half a screen past the right edge.
		BoneyardHiddenPos				= new Vector3 (screenRect.width, 12, -10);
		// The boneyard's origin is its centre (BoneyardRect and the tile slots lie around it), so
		// its 276-unit width is centred on the screen at the screen rect's centre.
		BoneyardVisiblePos				= new Vector3 (screenRect.center.x, BoneyardHiddenPos.y, -10);
		BoneyardRect					= new Rect 	 (-BoneyardWidth/2, 
															-BoneyardHeight/2,
															BoneyardWidth,
															BoneyardHeight);

		SetupNextGame ();
		
		// This point lies 30 + 34/2 = 47 units left of the screen's right edge. The count and
		// score x positions are laid out leftwards from it.
		float menuXLeft = screenRect.xMax - 
							(GameMenuButtonDistanceFromRight + (GameMenuButtonWidth / 2));

		// ***************************************
		// count
		BoardCountPvpX 					= menuXLeft - (BoardCountWidth / 2 + 5);
		// The count is centred half its 40-unit width plus 5 to the left of that point, which is
		// 25 units. Both game modes use the same position.
		BoardCountPvcX					= BoardCountPvpX;

		ScoreTextPvpNonFivesX			= menuXLeft - 8;
		// The fives score text sits another half count width plus 5 further left, 50 units left of
		// menuXLeft. The pvc positions reuse this value for both cases.
		ScoreTextPvpFivesX				= BoardCountPvpX - BoardCountWidth / 2 - 5;

		ScoreTextPvcNonFivesX			= ScoreTextPvpFivesX;
		ScoreTextPvcFivesX				= ScoreTextPvpFivesX;
		
		// ***************************************
		// board
		BoardRect						= new Rect (BoardCenter.x - BoardSize.x / 2,
													BoardCenter.y - BoardSize.y / 2,
													BoardSize.x,
													BoardSize.y);
		
		float minZoomFactor 			= 0.3f;
		float maxZoomFactor 			= 1.4f;
		
		// Zoom limits scale with the smaller of the board's dimensions divided by 320. For
		// example, a 640 by 960 board gives a factor of 2, so zoom runs from 0.6 to 2.8.
		float boardXOffset				= BoardSize.x / 320;
		float boardYOffset				= BoardSize.y / 320;
		
		float zoomOffset 				= Mathf.Min (boardXOffset, boardYOffset);
		
		BoardMinZoom					= minZoomFactor * zoomOffset;		
		BoardMaxZoom					= maxZoomFactor * zoomOffset;
	}
	
	
	// Next game call to action
	public static void SetupNextGame ()
	{
		Rect screenRect					= GetScreenRect ();

		// Adds half the absolute y offset of the game view controller, so the positions still line
		// up while that view is slid.
		float compensateForSlideToggle	= Mathf.Abs(RootView.Instance.GameViewController.CachedTransform.localPosition.y / 2);

		// The visible CTA centre sits half a CTA height plus a full ad height above the screen
		// bottom, leaving the ad room beneath it. The hidden position mirrors it below the bottom
		// edge.
		float boardButtonsHeight		= NextGameCTAHeight / 2 + NextGameAdHeight;
		float boardAdHeight				= NextGameAdHeight / 2;

		NextGameCTAVisiblePos 			= new Vector3 (0, (screenRect.yMin + boardButtonsHeight) + compensateForSlideToggle , 0);
		NextGameCTAHiddenPos 			= new Vector3 (0, (screenRect.yMin - boardButtonsHeight) + compensateForSlideToggle, 0);
		// Ad positions are only recalculated when native ads are enabled; otherwise they keep
		// their earlier values.
		if (AdsManager.Instance.AreNativeAdsEnabled)
		{
			NextGameAdVisiblePos 			= new Vector3 (0, (screenRect.yMin + boardAdHeight) + compensateForSlideToggle, 0);
			NextGameAdHiddenPos 			= new Vector3 (0, (screenRect.yMin - boardAdHeight) + compensateForSlideToggle, 0);
		}
	}
	
	private static Rect GetScreenRect ()
	{
		Vector2 screenSize				= ScreenManager.instance.screenSize;
		Vector2 halfScreenSize			= screenSize * 0.5f;
		
		// Centring on the origin makes xMin equal to -width/2, and the other layout values rely on
		// this.
		Rect screenRect					= new Rect (-halfScreenSize.x, -halfScreenSize.y, screenSize.x, screenSize.y);	// rect is in world units
		return screenRect;
	}
}
