using System.Windows.Controls;

// The icon art is missing: each icon is a blank placeholder element.
namespace Common.Icons
{
    public class Information : UserControl { }

    public class Warning : UserControl { }

    public class Error : UserControl { }

    public class Question : UserControl { }

    public class EditIcon : UserControl { }
}
