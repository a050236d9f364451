/*
 * Tutorial version of the AI game. In rounds 1 and 2 it deals fixed hands and puts every other
 * bone into a shuffled boneyard. Later rounds use the normal deal. AI plays are intercepted:
 * MakePlay only stores the play and posts AIPlayInterruptedForTutorial, and the play happens when
 * ContinueAIPlay is called, using forcedPlay instead if one is set. An AI draw can be forced to a
 * chosen bone while that bone is still in the boneyard.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialGame : AIGame
{
    public Bone? boneToForceDraw;
    public Play forcedPlay;

    private Play _savedPlay;

    public TutorialGame(TutorialMatch match) : base(match)
    {
    }
    
    public override void Deal()
    {
        if (Round > 2)
        {
            base.Deal();
            return;
        }
        
        var handDeal = DealForRound(Round);
        
        GoodGuy.Bones.Clear();
        AddBonesToHand(handDeal.GoodGuyHand, GoodGuy.Bones);
        
        BadGuy.Bones.Clear();
        AddBonesToHand(handDeal.BadGuyHand, BadGuy.Bones);   
       
        Boneyard = new Boneyard(Domino.BoneyardSize);
        // Every bone key not in either fixed hand goes into the boneyard as a new Bone. The fixed
        // hands for rounds 1 and 2 have no shared keys, so each key ends up in exactly one place.
        foreach (var bone in Bones.Values)
        {
            if (!handDeal.GoodGuyHand.Contains(bone.Key) && !handDeal.BadGuyHand.Contains(bone.Key))
            {
                Boneyard.Add(new Bone(bone.Key));
            }
        }

        Boneyard.Shuffle();
    }

    private GameDeal DealForRound(int round)
    {
        GameDeal gameDeal;
        
        switch (round)
        {
            case 1:
                gameDeal = new GameDeal
                {
                    GoodGuyHand = new List<string> { "66", "64", "42", "22", "21", "20", "11" },
                    BadGuyHand = new List<string> { "65", "55", "54", "53", "44", "33", "32" }
                };
                break;
            case 2:
                gameDeal = new GameDeal
                {
                    GoodGuyHand = new List<string> { "64", "55", "54", "52", "50", "31", "10" },
                    BadGuyHand = new List<string> { "66", "65", "63", "44", "43", "32", "21" }
                };
                break;
            default:
                gameDeal = new GameDeal();
                break;
        }

        return gameDeal;
    }
    
    private void AddBonesToHand(List<string> boneKeys,BoneList hand)
    {
        foreach (var boneKey in boneKeys)
        {
            hand.Add(new Bone(boneKey));
        }
    }

    public override void MakePlay(Play play)
    {
        _savedPlay = play;
        PostNotification(NotificationType.AIPlayInterruptedForTutorial);
    }

    public void ContinueAIPlay()
    {
        var play = _savedPlay;
        // A forced play replaces the saved one. Both are cleared before the base play runs, so the
        // next intercepted play starts fresh.
        if (forcedPlay != null)
        {
            play = forcedPlay;
        }
        _savedPlay = null;
        forcedPlay = null;
        
        base.MakePlay(play);
    }
    
    public override bool AIDrawFromBoneyard(ref Bone bone)
    {
        // So the UI can show an indicator that the AI will be drawing a bone.
        NotificationCenter.Instance.PostNotification(NotificationType.AIWillDrawBone);
        
        // The forced bone is used only if it is still in the boneyard; otherwise the normal AI
        // draw runs. It is cleared after use, so it applies to a single draw.
        if (boneToForceDraw != null && Boneyard.Contains(boneToForceDraw.Value))
        {
           bone = boneToForceDraw.Value;
            PlayerDrawBoneFromBoneyard(BadGuy, boneToForceDraw.Value, true);
           boneToForceDraw = null;
           return true;
        }
        
        return base.AIDrawFromBoneyard(ref bone);
    }   
    
    private struct GameDeal
    {
        public List<string> GoodGuyHand;
        public List<string> BadGuyHand;
    }
}
