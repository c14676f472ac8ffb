// Stand-in for Grasshopper's API: the members ZenviNia calls are added as the files that call them come to build.
