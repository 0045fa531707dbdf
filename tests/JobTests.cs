using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

/// <summary> One test a job (shared/jobs.md), played from the example's scenes as a player would. </summary>
public class JobTests
{
    [Fact]
    public void J01_TitleShowsSynopsisLoadsAndStartsOnAnyKey_QuitEnds()
    {
        Scene(0);
        var title = One<TitleUIComp>();
        Do("click Start");
        Wait(4);
        var lines = title.SynopsisPanel.GetComponentsInChildren<UILabel>();
        Assert.True(lines[0].alpha > 0.99f && lines[2].alpha < 0.01f);
        Wait(21);
        Assert.Equal(1f, title.FillBar.fillAmount);
        Assert.True(title.StartNotify.alpha > 0.99f);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Do("press Space");
        Wait(0.5f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Scene(0);
        Do("click Quit");
        Assert.True(Host.QuitRequested);
        Host.QuitRequested = false;
    }

    [Fact]
    public void J02_WaveSpawnsAroundThePlayer_KillsCountDown_LastKillCompletes()
    {
        Scene(1);
        int remaining = 0;
        ZallaRex.Events.EnemyNumberUpdate count = n => remaining = n;
        ESpawner.ENumberUpdate += count;
        Wait(5.5f);
        Assert.Equal("WAVE 1", One<UIWavePanel>().Label_Wave.text);
        Wait(2);
        var first = All<ZombieAI>();
        Assert.NotEmpty(first);
        Assert.All(first, z => Assert.InRange(z.transform.position.magnitude, 40f, 80f));
        Kill(first[0]);
        Assert.Equal(57, remaining);
        ClearWave();
        ESpawner.ENumberUpdate -= count;
        Assert.Equal("WAVE CLEARED", One<UIWavePanel>().Label_Wave.text);
        Assert.Empty(Host.Errors);
    }
}
