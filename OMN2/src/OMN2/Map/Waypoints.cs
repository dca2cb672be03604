/*
 * Tree node that groups waypoint items under a fixed label, keeping them in a collection created
 * at construction.
 */
using System.Xml.Serialization;
using OMN2Core.GPX;
using OMN2Core.Utils;

namespace OMN2.Map
{
	public class Waypoints : TreeViewItemBase
	{
		public override TreeNodeType NodeType
		{
			get { return TreeNodeType.Waypoints; }
		}

		private DirtyCollection<TreeViewItemBase> _waypoints;

		public Waypoints()
		{
            _waypoints = new DirtyCollection<TreeViewItemBase>();
		}

	    [XmlIgnore]
	    public override DirtyCollection<TreeViewItemBase> Children 
		{ 
			get
			{ 
				return _waypoints; 
			}
			// Assignments are ignored, so the constructor's collection stays the only child list.
			set{}
		}

			public Waypoints(ID aGpxId) : this()
		{
			// Stores the negated GPX id, so id 5 becomes -5.
			this.Id = new ID(-aGpxId.Id);
		}

	    [XmlIgnore]
		public override string name
		{
			get
			{
				return "Waypoints";
			}
			// Assignments are ignored and the name always reads "Waypoints".
			set { }
		}

		public override void CalculateStats()
		{
		}
	}
}
