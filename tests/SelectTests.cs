using UnityEngine;
using Xunit;

public class SelectTests
{
    // Issue 4 (J7): a left click on a placed defender selects it and shows its range; while it is selected
    // no new unit is created; a right click deselects it; a click on bare ground selects nothing.
    [Fact]
    public void ClickOnPlacedUnitSelectsItAndRightClickDeselects()
    {
        Play.Reset();
        Level.Build();
        Play.Frames(1);
        var mouse = Level.Mouse;
        var spot = new Vector3(-14, 0, -20);

        Play.AimAt(spot);
        mouse.soldiersButtons[0].onClick.Invoke();
        Play.Frames(5);
        var unit = mouse.currentUnit;
        Play.Click();
        Assert.Null(mouse.currentUnit);
        Assert.True(unit.IsPlaced());
        Assert.False(unit.rangeImg.gameObject.activeSelf);

        // Click on the soldier's body.
        Play.AimAt(spot + new Vector3(0, 1, 0));
        Play.Frames(1);
        Play.Click();
        Assert.Same(unit.gameObject, mouse.selectedUnit);
        Assert.True(unit.rangeImg.gameObject.activeSelf);

        int units = Object.FindObjectsOfType<Unit>().Length;
        Play.Key(KeyCode.Alpha1);
        Play.Frames(2);
        Assert.Null(mouse.currentUnit);
        Assert.Equal(units, Object.FindObjectsOfType<Unit>().Length);

        Play.Click(1);
        Assert.Null(mouse.selectedUnit);
        Assert.False(unit.rangeImg.gameObject.activeSelf);

        Play.AimAt(new Vector3(-25, 0, 0));
        Play.Frames(1);
        Play.Click();
        Assert.Null(mouse.selectedUnit);
        Assert.False(unit.rangeImg.gameObject.activeSelf);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }
}
