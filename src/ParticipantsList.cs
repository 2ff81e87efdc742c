/*
 * One page of participants together with the PageOptions that go with it.
 */
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public class ParticipantsList
    {
        public IEnumerable<Participant> Participants { get; set; }
        public PageOptions PageOptions { get; set; }
    }
}
