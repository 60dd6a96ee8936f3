// Stands in for the weld-monitoring web portal that the MellaRa app talks to.
Portal.PortalServer.Create(args).Run();
