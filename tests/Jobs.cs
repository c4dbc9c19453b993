using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One short test a job, through the scene that example/ builds.
public class Jobs
{
    static GameManager Play(int day = 1, bool info = false)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("day", day);
        Random.InitState(7);
        GameManager.showInfo = info;
        Host.Start();
        return GameManager.instance;
    }

    static Neuron[] Neurons => Object.FindObjectsOfType<Neuron>();

    [Fact]
    public void J1_RoundStartsFromStoredDayWithNetwork()
    {
        var game = Play(day: 3);

        Assert.Equal("DAY 3", game.dayLabel.text);
        Assert.Equal(70, game.RoundDuration);
        Assert.Equal(4, game.Health);
        Assert.Equal(3.55f, game.difficulty.waitTime, 3);
        Assert.Equal(2.05f, game.difficulty.minTime, 3);
        var neurons = Neurons;
        Assert.Equal(12, neurons.Length);
        Assert.Equal(new Vector3(0, 2), neurons[0].transform.position);
        Assert.Equal(new Vector3(3.5f, -0.5f), neurons[1].transform.position);
        Assert.Equal(new Vector3(-3.5f, -0.5f), neurons[2].transform.position);
        foreach (var n in neurons)
        {
            var linked = n.connections.Select(c => c.from == n ? c.to : c.from).ToList();
            var near = neurons.Where(o => o != n && Vector2.Distance(n.transform.position, o.transform.position) < 2.5f).ToList();
            Assert.True(neurons.All(o => o == n || Vector2.Distance(n.transform.position, o.transform.position) >= 1.3f));
            Assert.True(linked.Count >= 2);
            Assert.Empty(near.Except(linked));
        }
        Assert.Equal(neurons.Sum(n => n.connections.Count) / 2, Object.FindObjectsOfType<NeuronConnection>().Length);
    }
}
