/*
 * Summarises a batch of alarms by the ID of its last element and its size; a null or empty list
 * gives Guid.Empty and zero, so both cases read the same.
 */
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Common
{
    public class IncrementalLoadResult
    {
        public Guid Latest { get; set; }
        public int Count { get; set; }

        public IncrementalLoadResult(List<Alarm> list = null)
        {
            if (list != null && list.Count > 0)
            {
                Latest = list.LastOrDefault().ID;
                Count = list.Count;
            }
            else
            {
                Latest = Guid.Empty;
                Count = 0;
            }
        }
    }
}
