/*
 * Runs a fresh license check that reads the license file, turns any exception into an invalid
 * result, and offers a throwing variant for callers that need to stop.
 */
using System;
using ValmeRio.ASPNET.Components;

class KTools
{
    public Boolean IsLicenseValid()
    {
        try
        {
            KLicense objLicense = new KLicense();
            return objLicense.IsLicenseValid();
        }
        catch (Exception e)
        {

        }
        return false;
    }
    public void EnsureLicenseValid()
    {
        if (this.IsLicenseValid() == false)
        {
            throw new EmailAddressValidatorException("Invalid License");
        }
    }
    public KTools()
    {
    }
}
