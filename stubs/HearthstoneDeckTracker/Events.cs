// Stand-in for HDT's event API: the lists plug-ins add handlers to, and which the host runs.
using System;
using System.Collections.Generic;
using Hearthstone_Deck_Tracker.Hearthstone;

namespace Hearthstone_Deck_Tracker.API
{
    public class ActionList
    {
        private readonly List<Action> _actions = new List<Action>();

        public void Add(Action action) => _actions.Add(action);

        public void Execute()
        {
            foreach (var action in _actions.ToArray())
                action();
        }
    }

    public class ActionList<T>
    {
        private readonly List<Action<T>> _actions = new List<Action<T>>();

        public void Add(Action<T> action) => _actions.Add(action);

        public void Execute(T arg)
        {
            // A handler's exception reaches the caller here, whereas HDT's ActionList catches and
            // logs it.
            foreach (var action in _actions.ToArray())
                action(arg);
        }
    }

    public static class GameEvents
    {
        public static readonly ActionList OnGameStart = new ActionList();
    }

    public static class DeckManagerEvents
    {
        public static readonly ActionList<Deck> OnDeckSelected = new ActionList<Deck>();
    }
}
