/*
 * Declares an empty public class that has no members, fields or behavior.
 */
namespace Common.Config {
	public class GroupReset {

	}
}
