/*
 * Base for view operations that need game data. It stores the data and, when the data is not null,
 * calls CalculateAll once at construction, before any subclass code runs. Null data is accepted,
 * and some subclasses switch to their unanimated path when it is missing.
 */
using UnityEngine;

public abstract class DataDependentGameViewOperation : GameViewOperation 
{ 
    protected GameData _gameData;

    public DataDependentGameViewOperation(GameData gameData, GameView gameView) : base(gameView) 
    {  
        _gameData = gameData;
        
        if (_gameData != null)
        {
            _gameData.CalculateAll();
        }
    }  
}
