/*
 * Moves the unit to a nearby tile on a coin flip, steering toward an optional preferred row or
 * column. On tails, each activation spends the stored charges, moving once per charge, then resets
 * to one charge. On heads, the unit stays put and stores another charge. FindDestinationTile sorts
 * neighbouring tiles into preferred, not preferred and fallback, and AddTileToList keeps only
 * tiles found in the surrounding tile list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilityWanderer : AbilityBase
{
    protected int m_storedCharges;
    protected int m_preferredRow;
    protected int m_preferredCol;
    /// <summary>
    /// With this cap at 1, extra charges gained on heads are cut back before tails can spend them,
    /// so each tails result moves once.
    /// </summary>
    protected int m_maxCharges;

    public AbilityWanderer() { m_storedCharges = 1; m_preferredRow = 0; m_preferredCol = 0; m_maxCharges = 1; }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        // A value of -1 means no preference, and FindDestinationTile then skips that axis.
        m_preferredRow = abilityMetaData.GetIntVariable("PreferredRow", -1);
        m_preferredCol = abilityMetaData.GetIntVariable("PreferredCol", -1);
    }

    public override string GenerateContextualDescription()
    {
        return "This is the template text description for " + this.GetType();
    }

    protected override IEnumerator MainAbilityAction()
    {
        int coinFlipResult = AceScripter.RandomInt(2);

        // For example, after two heads m_storedCharges is 3, and it is clamped here to
        // m_maxCharges.
        if(m_storedCharges > m_maxCharges)
        {
            m_storedCharges = m_maxCharges;
        }

        // Choose Tail or Head
        if (/* Tails result is 0 */ coinFlipResult == 0)
        {
            // Move to a valid random location
            Vector2i destinationTile = new Vector2i();
            Vector2i previousTile = this.UnitInstance.Position;
            // if there are stored charges then move
            while (m_storedCharges != 0)
            {
                // chose the next tail that I want to move to        
                do
                {
                    // Retries until the pick differs from the tile the unit stood on when this
                    // tails result began.
                    destinationTile = FindDestinationTile();
                }
                while (destinationTile == previousTile);
                

                AceScripter.MoveUnit(this.UnitInstance.Board, this.UnitInstance, destinationTile);

                m_storedCharges--;
            }
            // Reset so that the next tails result moves at least once.
            m_storedCharges = 1;
            yield break;
        }
        // Head result is 1
        else if (coinFlipResult == 1) // remain, store charge
        {
            // Not clamped here; the cap is applied at the start of the next activation.
            m_storedCharges++;
            yield break;
        }
        else
        {
            Debug.Log("Wandered Ability: Coin Flip Result Not Possible!");
            yield break;
        }
    }

    // looks for tiles by row or column preference
    protected Vector2i FindDestinationTile()
    {
        // Tile
        Vector2i tempTile;
        // Get a list of tiles surrounding my tile
        List<Vector2i> validTiles = AceScripter.CalculateListOfSurroundingTiles(this.UnitInstance.Board, this.UnitInstance.Position);

        // Create two list of tiles
        List<Vector2i> preferredTiles = new List<Vector2i>();
        List<Vector2i> notPreferredTiles = new List<Vector2i>();


        if ( m_preferredRow != -1 )
        {
            // For example, at y 3 with preferred row 1 the difference is 2, so the tile one row
            // lower, at y 2, is preferred.
            if( this.UnitInstance.Position.y - m_preferredRow > 0 ) // move down row
            {
                tempTile = new Vector2i(this.UnitInstance.Position.x, this.UnitInstance.Position.y - 1);
                AddTileToList(validTiles, preferredTiles, tempTile);
            }
            else if( this.UnitInstance.Position.y - m_preferredRow == 0 ) //stay put
            {
                // The unit is already on the preferred row, so the sideways tiles in that row are
                // kept as second choice.
                tempTile = new Vector2i(this.UnitInstance.Position.x - 1, this.UnitInstance.Position.y);
                AddTileToList(validTiles, notPreferredTiles, tempTile);
                tempTile = new Vector2i(this.UnitInstance.Position.x + 1, this.UnitInstance.Position.y);
                AddTileToList(validTiles, notPreferredTiles, tempTile);
            }
            else if( this.UnitInstance.Position.y - m_preferredRow < 0 ) // move up row
            {
                tempTile = new Vector2i(this.UnitInstance.Position.x, this.UnitInstance.Position.y + 1);
                AddTileToList(validTiles, preferredTiles, tempTile);
            }
        }
        // Column checks run after the row checks, so with both set, moves toward either line share
        // the preferred list.
        if (m_preferredCol != -1)
        {
            if (this.UnitInstance.Position.x - m_preferredCol > 0) // move down column
            {
                tempTile = new Vector2i(this.UnitInstance.Position.x - 1, this.UnitInstance.Position.y);
                AddTileToList(validTiles, preferredTiles, tempTile);
            }
            else if (this.UnitInstance.Position.x - m_preferredCol == 0) // stay put
            {
                tempTile = new Vector2i(this.UnitInstance.Position.x, this.UnitInstance.Position.y - 1);
                AddTileToList(validTiles, notPreferredTiles, tempTile);
                tempTile = new Vector2i(this.UnitInstance.Position.x, this.UnitInstance.Position.y + 1);
                AddTileToList(validTiles, notPreferredTiles, tempTile);
            }
            else if (this.UnitInstance.Position.x - m_preferredCol < 0) // move up column
            {
                tempTile = new Vector2i(this.UnitInstance.Position.x + 1, this.UnitInstance.Position.y);
                AddTileToList(validTiles, preferredTiles, tempTile);
            }
        }

        // if the list of preferred tiles is not empty
        Vector2i desiredDestinationTile = AceScripter.ChooseRandomPosition(preferredTiles);
        // if the list of preferred tiles is empty
        if( desiredDestinationTile == BattleConstants.NullVector2i )
        {
            desiredDestinationTile = AceScripter.ChooseRandomPosition(notPreferredTiles);
        }
        if( desiredDestinationTile == BattleConstants.NullVector2i ) // Any random adjacent that is valid
        {
            // Last resort when neither list produced a tile.
            desiredDestinationTile = AceScripter.PickRandomAdjacentTile(this.UnitInstance.Board, this.UnitInstance.Position, true, true, true, true);
        }
        return desiredDestinationTile;
    }

    /// <summary>
    /// Adds curTile only if it appears in validList, so neighbours missing from the surrounding
    /// list never enter either list.
    /// </summary>
    protected void AddTileToList(List<Vector2i> validList, List<Vector2i> listToAddTo, Vector2i curTile)
    {
        if (validList.Contains(curTile))
        {
            listToAddTo.Add(curTile);
        }
    }
}
