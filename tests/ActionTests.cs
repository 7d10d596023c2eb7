/*
 * Runs GSAction actions in two ways: attached to a GameObject with RunAction and stepped by
 * Engine.Frame at 1/60 s, or driven by hand through reinit and process. xUnit builds a new
 * instance for every test, so the constructor resets the engine before each one.
 */
using System.Collections.Generic;
using GSAction;
using UnityEngine;
using Xunit;

public class ActionTests
{
    public ActionTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void SequenceMovesWithEaseThenRunsDelegateAndEnds()
    {
        var go = new GameObject("mover");
        var delegateTimes = new List<float>();
        bool ended = false;
        var move = Modifiers.sin1(new Position(0.5f, DirectionMode.Absolute, new Vector3(3, -2, 0), false));
        var seq = new Sequence(move, new GSAction.Delegate(0.25f, (a, t) => delegateTimes.Add(a.time01)));
        seq.delegateActionEnded = a => ended = true;
        go.RunAction(seq);

        // 15 frames of 1/60 s are 0.25 s, half of the 0.5 s move; a straight move would be at x =
        // 1.5 by then.
        for (int i = 0; i < 15; i++) Engine.Frame(1f / 60f);
        // The eased move is ahead of a straight one halfway through its 0.5 s.
        Assert.True(go.transform.position.x > 3 * 0.5f);
        Assert.False(ended);

        // At most 60 more frames (1 s) cover the rest of the move and the delegate's 0.25 s. The
        // loop stops on the frame the end callback fires.
        for (int i = 0; i < 60 && !ended; i++) Engine.Frame(1f / 60f);
        Assert.True(ended);
        Assert.Equal(3f, go.transform.position.x, 3);
        Assert.Equal(-2f, go.transform.position.y, 3);
        Assert.Equal(1f, delegateTimes[delegateTimes.Count - 1], 3);
        Engine.Frame(1f / 60f);
        Assert.Null(go.GetComponent<GSActionComponent>());
    }

    [Fact]
    public void RepeatRunsItsChildTheGivenTimesAcrossOneLongStep()
    {
        var go = new GameObject("r");
        int loops = 0;
        var child = new GSAction.Delegate(0.5f, (a, t) => { if (a.completed) loops++; });
        var repeat = new Repeat(child, 3);
        Assert.Equal(1.5f, repeat.duration, 3);
        repeat.reinit(go);
        // Worked: 1.2 s covers two 0.5 s loops and 0.2 s of the third. The next 0.3 s brings the
        // total to the 1.5 s duration and gives the third completion.
        repeat.process(go, 1.2f, true);
        Assert.Equal(2, loops);
        Assert.False(repeat.completed);
        repeat.process(go, 0.3f, true);
        Assert.Equal(3, loops);
        Assert.True(repeat.completed);
    }

    [Fact]
    public void SpawnLastsAsItsLongestChildAndEndsAll()
    {
        var go = new GameObject("s");
        var shortMove = new Position(1f, DirectionMode.Relative, new Vector3(1, 0, 0), false);
        var longScale = new Scale(3f, DirectionMode.Absolute, new Vector3(2, 2, 2));
        var spawn = new Spawn(shortMove, longScale);
        // 200 frames are about 3.33 s, which is past the longest child's 3 s.
        Assert.Equal(3f, spawn.duration, 3);
        go.RunAction(spawn);
        for (int i = 0; i < 200; i++) Engine.Frame(1f / 60f);
        Assert.True(spawn.completed && shortMove.completed && longScale.completed);
        Assert.Equal(1f, go.transform.position.x, 3);
        Assert.Equal(2f, go.transform.localScale.y, 3);
    }
}
