// Stand-in for the Tekla Structures Open API: the members ZenviNia calls are added as the files that call them come to build.
