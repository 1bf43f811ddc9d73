/*
 * Empty per-connection object that FunConnectNew attaches to each token.
 */
using System.Net.Sockets;

namespace ObleRen
{
	public class CQuadatiaTokenCustomYP
	{
        public CQuadatiaTokenCustomYP()
		{
        }
    }
}
