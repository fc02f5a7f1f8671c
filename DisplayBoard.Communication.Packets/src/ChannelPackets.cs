using System;
using System.Collections.Generic;

namespace DisplayBoard.Communication.Packets
{
    /// <summary>
    /// Brightness of a channel in percent.
    /// </summary>
    [Serializable]
    public class SetBrightness
    {
        public int Channel { get; set; }

        public int Brightness { get; set; }
    }

    /// <summary>
    /// Loads a layout file and keeps it under Name, or under its file name when Name is empty.
    /// </summary>
    [Serializable]
    public class LoadLayout
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }

        public string FileName { get; set; }

        public string Name { get; set; }
    }

    [Serializable]
    public class ShowLayout
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }

        public string Name { get; set; }

        public bool ClearOthers { get; set; }
    }

    [Serializable]
    public class HideLayout
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Unloads the named layout, or every layout when Name is empty.
    /// </summary>
    [Serializable]
    public class UnloadLayout
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Hides every shown layout.
    /// </summary>
    [Serializable]
    public class Clear
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }
    }

    /// <summary>
    /// Sets a property of an element in the named layout, or in every loaded layout when Name is
    /// empty.
    /// </summary>
    [Serializable]
    public class SetProperty
    {
        public int Channel { get; set; }

        public string Name { get; set; }

        public string ElementName { get; set; }

        public string PropertyName { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Calls a method of an element in the named layout, or in every loaded layout when Name is
    /// empty.
    /// </summary>
    [Serializable]
    public class CallMethod
    {
        public int Channel { get; set; }

        public string Name { get; set; }

        public string ElementName { get; set; }

        public string MethodName { get; set; }

        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// Shows the layouts in turn, each for Duration, round and round.
    /// </summary>
    [Serializable]
    public class ShowLayoutPlaylist
    {
        public int Channel { get; set; }

        public bool SendCurrenView { get; set; }

        public List<string> LayoutNames { get; set; } = new List<string>();

        public TimeSpan Duration { get; set; }
    }
}
