
namespace TV_Universal
{
	//
	// Summary:
	//     The cost of the network.
	public enum NetworkCost
	{
		//
		// Summary:
		//     Normal Cost.
		Normal = 0,
		//
		// Summary:
		//     Conservative Cost.
		Conservative = 1,
		//
		// Summary:
		//     User Opt-In Cost.
		OptIn = 2
	}
}
