/*
 * Supplies the iOS Facebook implementation by fetching the IOSFacebook component, adding one if
 * absent.
 */
using UnityEngine;

namespace Facebook
{
	public class IOSFacebookLoader : CompiledFacebookLoader
	{
		protected override IFacebook fb
		{
			get
			{
				return FBComponentFactory.GetComponent<IOSFacebook>(IfNotExist.AddNew);
			}
		}
	}
}
