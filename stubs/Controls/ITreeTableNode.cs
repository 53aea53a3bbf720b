// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Controls.Controls
{
    public interface ITreeTableNode
    {
        bool HasChildren { get; }

        int ChildCount { get; }

        ITreeTableNode Parent { get; }

        ITreeTableNode GetChild(int nIndex);

        int GetIndex(ITreeTableNode node);

        object GetValue(int nColumnIndex);

        void SetValue(int nColumnIndex, object value);

        bool IsEditable(int nColumnIndex);
    }

    public interface ITreeTableNode2 : ITreeTableNode
    {
        void SwapChildren(int nIndex1, int nIndex2);
    }
}
