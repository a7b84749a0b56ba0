/*
 * Runs when a battle ends. It logs the size of the recorded command list. If a replay simulation
 * exists, it deflate-compresses the commands to log their compressed size, replays them all into
 * that simulation, and logs whether the sync hashes match and how long the replay took. It then
 * fills a BattleRewardsParameters from the simulation master and local player data, picks a
 * rewards result key, and hands both to the loaded BattleRoot. The task stays open until the
 * rewards screen calls ContinueCB.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using Unity.IO.Compression;

public class VisualTaskGameFinished : AbstractVisualTask
{
	private bool m_playerVictory;
	private BattleRewards.BattleRewardContinueDelegate m_continueDelegate;
	
	public VisualTaskGameFinished(bool playerVictory, BattleRewards.BattleRewardContinueDelegate continueDelegate)
	{
		m_playerVictory = playerVictory;
		m_continueDelegate = continueDelegate;
	}

	public override void Start()
	{
		base.Start();

		List<ulong> commands = m_simulationMaster.CommandArchiver.Commands;

        int length = commands.Count;
    	// Each command is a ulong, so the logged byte count is 8 per command; for example, 100
    	// commands log 800 bytes.
    	Debug.Log( String.Concat(length, " commands, ", 8 * length, " bytes") );

        BattleSimulation sim = m_simulationMaster.ReplaySimulation;

        if (sim != null)
        {
            /* Test the compressed archive */
            int compressedSize = 0;
            using (var compressedStream = new MemoryStream())
            {
                using (var compressor = new DeflateStream(compressedStream, CompressionMode.Compress))
                {
                    byte[] buffer = new byte[8];
                    for (int i = 0; i < commands.Count; i++)
                    {
                        ulong c = commands[i];
                        for (int j = 0; j < 8; j++)
                        {
                            // Splits the command into bytes, least significant first; for example,
                            // 0x0102 fills the buffer with 0x02, 0x01 and then six zeros.
                            buffer[j] = (byte)((c >> (j * 8)) & 0xff);
                        }
                        compressor.Write(buffer, 0, buffer.Length);
                    }
                    // Read inside the compressor's using block, so it reflects only what the
                    // compressor has written to the memory stream so far.
                    compressedSize = (int)compressedStream.Length;
                }
            }
            Debug.Log("Compressed command size: " + compressedSize);

            DateTime fullResimStart = DateTime.Now;
            // Copies the commands into a separate archiver so that popping them for the replay
            // consumes this copy rather than the master archiver.
            CommandArchiver fullResimCommands = new CommandArchiver();
            for (int i = 0; i < commands.Count; i++)
            {
                fullResimCommands.PushCommand(commands[i]);
            }
            ulong command;
            while (fullResimCommands.TryPopCommand(false, out command))
            {
                sim.ExecuteCommand(command);
            }
            // Compares the replay's sync hash with the live battle simulation's; equal values mean
            // the recorded commands reproduced the same state.
            Debug.Log("Replay hash match: " + (sim.GetSyncHash().Value == m_simulationMaster.BattleSimulation.GetSyncHash().Value));
            Debug.Log("Replay hash: " + sim.GetSyncHash().Value + " Main hash: " + m_simulationMaster.BattleSimulation.GetSyncHash().Value + " Shadow hash: " + m_simulationMaster.ShadowSimulation.GetSyncHash().Value);
            // Taken after the hash logging, so the reported duration also includes computing and
            // logging those hashes.
            DateTime fullResimEnd = DateTime.Now;
            Debug.Log("Full resimulation: " + (fullResimEnd - fullResimStart).TotalMilliseconds +
                "ms for " + commands.Count + " commands");

        }



		BattleRewardsParameters battleParams = new BattleRewardsParameters();
		battleParams.Victory = m_playerVictory;
		// The rewards screen calls ContinueCB rather than the stored delegate, so the task is
		// marked done before the caller's continuation runs.
		battleParams.ContinueDelegate = ContinueCB;

        battleParams.DungeonStoryId = m_simulationMaster.DungeonStory.StoryId;
        battleParams.DungeonActIndex = m_simulationMaster.DungeonAct.ActIndex;
        battleParams.DungeonChapter = m_simulationMaster.DungeonChapter;

        battleParams.TutorialId = m_simulationMaster.TutorialId;

        battleParams.Duration = m_simulationMaster.ElapsedTime;

		if (m_playerVictory == false) 
		{
			// Revive cost is only filled in on a defeat; on a victory it keeps the parameter
			// object's default.
			battleParams.ReviveCostGems = GameMaster.Instance.LocalPlayerData.CombatSaveData.ReviveCost;
		}
		
		bool isLastChapter = false;

		DungeonAct act = m_simulationMaster.DungeonAct;
		List<DungeonChapter> actChapters = act.Chapters;
		// Compares by reference with the act's last chapter, which is what selects the boss
		// victory result below.
		if ( m_simulationMaster.DungeonChapter == actChapters[actChapters.Count-1]) {
			isLastChapter = true;
		}
		
		ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot> ();
		// The cast gives null when the loaded shell scene is not a BattleRoot; then FinishBattle
		// is skipped and nothing here arranges a call to ContinueCB.
		BattleRoot battleRoot = shellRoot as BattleRoot;

        if( battleRoot != null )
        {
            // Defeat is the default. A win on the act's last chapter, for example chapter 3 of 3,
            // gives "battleRewardsVictoryBoss".
            string battleResult = "battleRewardsDefeat";

            if (m_playerVictory)
            {
                if (isLastChapter)
                {
                    battleResult = "battleRewardsVictoryBoss";
                }
                else
                {
                    battleResult = "battleRewardsVictory";
                }
            }

            battleRoot.FinishBattle(battleResult, battleParams);
        }
	}

	private void ContinueCB()
	{
		// Marks the task done first; the continuation delegate is optional and is skipped when
		// null.
		MarkDone();

		if (m_continueDelegate != null) 
		{
			m_continueDelegate();
		}
	}
}
