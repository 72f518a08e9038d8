// Stand-in for the cakeslice outline effect (cakeslice.OutlineEffect, cakeslice.Outline): the effect keeps the set of outlines it draws and each outline its colour index; there is no drawing.
using System.Collections.Generic;
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        public int color;
    }

    public class OutlineEffect : MonoBehaviour
    {
        private readonly List<Outline> _outlines = new List<Outline>();

        public IReadOnlyList<Outline> outlines => _outlines;

        public void AddOutline(Outline outline)
        {
            if (!_outlines.Contains(outline))
            {
                _outlines.Add(outline);
            }
        }

        public void RemoveOutline(Outline outline)
        {
            _outlines.Remove(outline);
        }
    }
}
