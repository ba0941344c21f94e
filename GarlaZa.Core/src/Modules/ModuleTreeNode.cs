/*
 * A node of a module menu tree, holding a title, menu control, navigate URL, optional icon URLs
 * and unique name, plus a parent link and a child collection. Only Title and the two icon URLs can
 * be changed after construction. The parent is set only by the full constructor and has no setter,
 * so nodes built with the shorter constructors always have a null Parent. Adding a node to another
 * node's Children never sets this link.
 */
namespace GarlaZa.Core.Modules
{
    public class ModuleTreeNode
    {
        private ModuleTreeNode m_parent;
        private ModuleTreeNodeCollection m_children;
        private string m_title;
        private string m_menuControl;
        private string m_smallIconUrl;
        private string m_largeIconUrl;
        private string m_navigateUrl;
        private string m_uniqueName;

        public ModuleTreeNode(string title, string menuControl, string navigateUrl)
            : this(title, menuControl, navigateUrl, null, null, null, null, new ModuleTreeNodeCollection()) { }

        /// <summary>
        /// Note the argument order: uniqueName is fourth here but sixth in the full constructor,
        /// after the two icon URLs.
        /// </summary>
        public ModuleTreeNode(string title, string menuControl, string navigateUrl, string uniqueName)
            : this(title, menuControl, navigateUrl, null, null, uniqueName, null, new ModuleTreeNodeCollection()) { }

        public ModuleTreeNode(string title, string menuControl, string navigateUrl, string smallIconUrl, string largeIconUrl,
            string uniqueName, ModuleTreeNode parent, ModuleTreeNodeCollection children)
        {
            m_title = title;
            m_menuControl = menuControl;
            m_smallIconUrl = smallIconUrl;
            m_largeIconUrl = largeIconUrl;
            // The parent can only be set here.
            m_parent = parent;
            // This is stored as given. A null passed to the full constructor makes Children return
            // null, and passing one collection to two nodes makes them share children.
            m_children = children;
            m_navigateUrl = navigateUrl;
            m_uniqueName = uniqueName;
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }
        public string SmallIconUrl
        {
            get
            {
                return m_smallIconUrl;
            }
            set
            {
                m_smallIconUrl = value;
            }
        }
        public string LargeIconUrl
        {
            get
            {
                return m_largeIconUrl;
            }
            set
            {
                m_largeIconUrl = value;
            }
        }
        public string UniqueName
        {
            get
            {
                return m_uniqueName;
            }
        }
        public string MenuControl
        {
            get
            {
                return m_menuControl;
            }
        }
        public string NavigateUrl
        {
            get
            {
                return m_navigateUrl;
            }
        }
        public ModuleTreeNode Parent
        {
            get
            {
                return m_parent;
            }
        }
        public ModuleTreeNodeCollection Children
        {
            get
            {
                return m_children;
            }
        }
    }
}
