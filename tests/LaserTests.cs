using System.Reflection;
using UnityEngine;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

public class LaserTests
{
    /// <summary>South (0,1,-10) to North (0,1,10) at 4 units a second takes 5 s; only an ANGLE laser then slides sideways.</summary>
    [Theory]
    [InlineData("PERPENDICULAR", false)]
    [InlineData("ANGLE", true)]
    [InlineData("DIAGONAL", false)]
    public void LaserCrossesTheArenaThenSlidesOnlyAtAnAngleAndIsDestroyed(string type, bool slides)
    {
        Start(SCENES.MINIGAME_LASER_JUMPING);
        var minigame = Object.FindObjectOfType<LaserMinigame>();
        var prefab = (GameObject)typeof(LaserMinigame).GetField("laserPrefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(minigame);
        var laser = Object.Instantiate(prefab).GetComponent<Laser>();
        laser.Init(new Laser._LaserData
        {
            spawn = new Laser._LaserData._LaserSpawn { from = "South", to = "North" },
            laser_beam_direction_type = type,
            laser_movement_speed = 4
        });
        Step(2.5f);
        Assert.True((laser.transform.position - new Vector3(0, 1, 0)).magnitude < 0.01f);
        Step(2.6f);
        Assert.Equal(slides, laser != null);
        if (slides) Assert.True(laser.transform.position.x > 0.1f && laser.transform.position.z == 10);
        Step(12);
        Assert.True(laser == null);
    }

    [Fact]
    public void InitLasersSpawnsEachLaserAtItsTime()
    {
        Start(SCENES.MINIGAME_LASER_JUMPING);
        Object.FindObjectOfType<LaserMinigame>().InitLasers();
        foreach (var (seconds, count) in new[] { (0.98f, 0), (0.04f, 1), (2f, 2), (2f, 3) })
        {
            Step(seconds);
            Assert.Equal(count, Object.FindObjectsOfType<Laser>().Length);
        }
    }
}
