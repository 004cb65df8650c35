/*
 * Pairs a name with a System.Drawing Color, set either through the two read-write properties or
 * together through the second constructor.
 */
using System.Drawing;

class Bloom
{
    private string _Name;
    public string Name
    {
        get { return _Name; }
        set { _Name = value; }
    }

    private Color _Value;
    public Color Value
    {
        get { return _Value; }
        set { _Value = value; }
    }

    public Bloom() { }

    public Bloom(string name, Color value)
    {
        _Name = name;
        _Value = value;
    }
}
