/*
 * Combines two EvalField instances into one shape: a point is inside when FieldSolid contains it
 * and FieldExclude does not, so exclude shapes remove volume from the solid ones. StartPoints is
 * cleared and copied together with the fields.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace LD10Tanks
{
    public class EvalLevel
    {
        public List<Vector3> StartPoints = new List<Vector3>();
        public EvalField FieldSolid = new EvalField();
        public EvalField FieldExclude = new EvalField();

        public EvalLevel()
        {
        }

        public void Clear()
        {
            StartPoints.Clear();
            FieldSolid.Clear();
            FieldExclude.Clear();
        }
        public bool IsInside(ref Vector3 pt)
        {
            return FieldSolid.IsInside(ref pt) && !FieldExclude.IsInside(ref pt);
        }
        public void CopyFrom(EvalLevel src)
        {
            Clear();
            StartPoints.AddRange(src.StartPoints);
            FieldSolid.CopyFrom(src.FieldSolid);
            FieldExclude.CopyFrom(src.FieldExclude);
        }
    }
}
