using System.Windows.Forms;
using BraviTo;
using AldaTec;
using LanteVel;
using RalraFen;
using BeldeDex;

namespace RalraFen
{
}
