// Stand-in for Lunar Mobile Console's CVar, CAction and CRegistry (the plugin is not available):
// only what the game's LunarConsolePlugin files name.
namespace LunarConsolePlugin
{
    public class CVar
    {
        static int s_nextId;

        public CVar(string name)
        {
            Id = s_nextId++;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
    }
}

namespace LunarConsolePluginInternal
{
    public class CAction
    {
    }

    public class CRegistry
    {
    }
}
